/*
 * Renders a collection as a table inside the Grid named grid. Whenever ItemsSource is assigned,
 * the grid is emptied and rebuilt: a header row is built from Columns, followed by one row per
 * item. Each column's Text, row style and tap command bindings are copied into fresh bindings on
 * per-cell labels whose BindingContext is the row item, while tap commands resolve against the
 * control's own BindingContext. Columns and OverrideRowColor are read only during a rebuild, so
 * they must be set before ItemsSource for their settings to appear.
 */
#nullable enable

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DALSAFEN.Shared.Mobile.Framework.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HOSTableControl : ContentView
    {
        /// <summary>
        /// Five units left and right, three top and bottom; used by both header and cell labels.
        /// </summary>
        private static readonly Thickness LABEL_PADDING = new Thickness(5, 3);

        /// <summary>
        /// Assigning a new value runs ItemSourceChanged, which rebuilds the whole grid; assigning
        /// an equal value again does not, since the change callback fires only when the value
        /// differs.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(HOSTableControl), null, propertyChanged: ItemSourceChanged);
        public IEnumerable ItemsSource 
        { 
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value); 
        }

        /// <summary>
        /// Takes effect only when it is a Binding; its path is evaluated per row item to color a
        /// full-width layer behind that row's cells.
        /// </summary>
        public BindingBase OverrideRowColor { get; set; }

        /// <summary>
        /// Read only while rebuilding, so changes made after ItemsSource is set do not show until
        /// ItemsSource is assigned again.
        /// </summary>
        public IList<HOSTableControlColumn> Columns { get; } = new List<HOSTableControlColumn>();
        
        public HOSTableControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A null ItemsSource skips the rebuild, so the previous table stays on screen.
        /// </summary>
        private static void ItemSourceChanged(BindableObject sender, object oldValue, object newValue)
        {
            var control = sender as HOSTableControl;

            if(control is not null && control.ItemsSource is not null && control.Columns is not null)
            {
                var grid = control.grid;
                // Clearing all three collections first keeps a repeated assignment from stacking
                // new cells over old ones.
                grid.RowDefinitions.Clear();
                grid.ColumnDefinitions.Clear();
                grid.Children.Clear();

                for (var colIndex = 0; colIndex < control.Columns.Count; colIndex++)
                {
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = control.Columns[colIndex].Width });
                    // The one-unit right margin leaves a visible gap between neighbouring header
                    // cells.
                    var header = new Label { Text = control.Columns[colIndex].Header, Padding = LABEL_PADDING, Margin= new Thickness(0,0,1,0),
                        BackgroundColor = Application.Current.GetResource<Color>("HOS_Primary_Color", Color.Blue), TextColor = Color.White,HorizontalTextAlignment=TextAlignment.Center };
                    Grid.SetRow(header, 0);
                    Grid.SetColumn(header, colIndex);
                    grid.Children.Add(header);
                }

                // Cast lets the non-generic source be counted and indexed through LINQ.
                var listItems = control.ItemsSource.Cast<object>();

                // Row 0 holds the headers, so the item at list index i goes to grid row i + 1.
                for(var rowIndex = 1; rowIndex < listItems.Count() + 1; rowIndex++)
                {
                    var rowItem = listItems.ElementAt(rowIndex - 1);

                    // Even grid rows get a shaded layer spanning all columns: the items at list
                    // index 1, 3 and so on. The layer is added before the labels so they draw on
                    // top of it.
                    if (rowIndex % 2 == 0)
                    {
                        var altBg = new ContentView();
                        
                        altBg.SetAppThemeColor(BackgroundColorProperty,Application.Current.GetResource<Color>("HOS_Alternate_Row_Color", Color.LightGray),Application.Current.GetResource<Color>("HOS_Alternate_Row_Dark_Color", Color.LightGray));

                        Grid.SetRow(altBg, rowIndex);
                        Grid.SetColumnSpan(altBg, control.Columns.Count);
                        grid.Children.Add(altBg);
                    }

                    if(control.OverrideRowColor is Binding overrideRowBinding)
                    {
                        // Added after the alternate shading, so wherever the bound color is set it
                        // covers that shading.
                        var bgFlag = new ContentView { BindingContext = rowItem };
                        // A new Binding is built from the supplied one so it resolves against this
                        // row's item; only the five listed properties are carried over, so Source
                        // and the rest are not.
                        bgFlag.SetBinding(BackgroundColorProperty,
                            new Binding()
                            {
                                Converter = overrideRowBinding.Converter,
                                Mode = overrideRowBinding.Mode,
                                Path = overrideRowBinding.Path,
                                StringFormat = overrideRowBinding.StringFormat,
                                ConverterParameter = overrideRowBinding.ConverterParameter
                            });
                        Grid.SetRow(bgFlag, rowIndex);
                        Grid.SetColumnSpan(bgFlag, control.Columns.Count);
                        grid.Children.Add(bgFlag);
                    }

                    for (var colIndex = 0; colIndex < control.Columns.Count; colIndex++)
                    {
                        var column = control.Columns[colIndex];
                        var lblContent = new Label
                        {
                            BindingContext = rowItem,
                            Padding = LABEL_PADDING,
                            HorizontalTextAlignment = TextAlignment.Center,
                            FontFamily = column.FontFamily,
                        };
                        Grid.SetRow(lblContent, rowIndex);
                        Grid.SetColumn(lblContent, colIndex);
                        grid.Children.Add(lblContent);

                        // A Binding shows a per-item value, a plain string shows the same text in
                        // every row, and anything else leaves the cell empty.
                        if (column.Text is Binding contentSourceBinding)
                        {
                            lblContent.SetBinding(Label.TextProperty,
                                new Binding()
                                {
                                    Converter = contentSourceBinding.Converter,
                                    Mode = contentSourceBinding.Mode,
                                    Path = contentSourceBinding.Path,
                                    StringFormat = contentSourceBinding.StringFormat,
                                    ConverterParameter = contentSourceBinding.ConverterParameter
                                });
                        }
                        else if (column.Text is string contentText)
                        {
                            lblContent.Text = contentText;
                        }

                        // Even rows take DarkRowStyle and odd rows LightRowStyle. Without a style
                        // binding, even rows fall back to the BodyCopy color, or black, and odd
                        // rows keep the default color.
                        if ((rowIndex % 2 == 0 ? column.DarkRowStyle : column.LightRowStyle) is Binding rowStyleBinding)
                        {
                            lblContent.SetBinding(Label.StyleProperty,
                                new Binding()
                                {
                                    Converter = rowStyleBinding.Converter,
                                    Mode = rowStyleBinding.Mode,
                                    Path = rowStyleBinding.Path,
                                    StringFormat = rowStyleBinding.StringFormat,
                                    ConverterParameter = rowStyleBinding.ConverterParameter
                                });
                        }
                        else if (rowIndex % 2 == 0)
                        {
                            lblContent.TextColor = Application.Current.GetResource<Color>("BodyCopy", Color.Black);
                        }

                        if (column.TappedCommand is Binding tapBinding)
                        {
                            // The command path resolves against the control's BindingContext as it
                            // was at rebuild time, while the tapped row's item is passed as the
                            // parameter.
                            var tapGR = new TapGestureRecognizer {
                                CommandParameter = rowItem,
                                BindingContext = control.BindingContext
                            };
                            tapGR.SetBinding(TapGestureRecognizer.CommandProperty, new Binding()
                            {
                                Converter = tapBinding.Converter,
                                Mode = tapBinding.Mode,
                                Path = tapBinding.Path,
                                StringFormat = tapBinding.StringFormat,
                                ConverterParameter = tapBinding.ConverterParameter
                            });
                            lblContent.GestureRecognizers.Add(tapGR);

                        }

                    }

                }
                
            }
        }

    }
}
