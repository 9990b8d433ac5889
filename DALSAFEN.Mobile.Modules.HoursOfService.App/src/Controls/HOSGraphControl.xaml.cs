/*
 * Draws a driver's duty status day as a 24-hour chart on a SkiaSharp canvas view, with one row
 * each for off duty, sleeper berth, driving and on duty. Each bindable property change invalidates
 * the canvas. PaintSurface then redraws everything, always in the same order: background, grid,
 * axis labels, and then, only while the view is enabled, the status bars, exemption stripes and
 * violation markers. Every x position is measured from DayStartTime, which
 * CurrentDatePropertyChanged loads from the static RulesService. DrawStatusEntries and
 * DrawViolations call that service without a null check, so it must be assigned before an enabled
 * graph paints.
 */
using Plugin.Segmented.Control;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DALSAFEN.Mobile.Modules.HoursOfService.App.Helpers;
using DALSAFEN.Mobile.Modules.HoursOfService.App.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Shared.HoursOfService.Common.Enums;
using DALSAFEN.Shared.HoursOfService.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Extensions;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HOSGraphControl : ContentView
    {
        #region Constants

#pragma warning disable IDE1006
        /// <summary>
        /// Gap between the right end of a y-axis label and the right side of the 70-pixel label
        /// column. With LEFT_MARGIN 30, labels end at x = 30 + 70 - 20 = 80.
        /// </summary>
        private static int TEXT_RIGHT_MARGIN = 20;
#pragma warning restore IDE1006

        // Distance from the left of the HOSGraphControl where the graph starts
        private const int LEFT_MARGIN = 30;
        // Distance from the right of the HOSGraphControl where the graph stops
        private const int RIGHT_MARGIN = 60;
        // Distance from the top and bottom of the HOSGraphControl where the grid starts/stops
        private const int VERTICAL_MARGIN = 30;

        // How tall the X axis labels are
        private const int X_AXIS_TEXT_HEIGHT = 60;
        // Font size of the X axis labels
        private const int X_AXIS_TEXT_SIZE = 25;

        // How wide the Y axis labels are
        private const int Y_AXIS_TEXT_WIDTH = 70;
        // Font size of the Y axis labels
        private const int Y_AXIS_TEXT_SIZE = 30;

        // The height of each status bar
        private const int BAR_HEIGHT = 50;
        // The width of each drop in status
        private const int TRANSITION_WIDTH = 3;

        // Width of the violation line
        private const int VIOLATION_LINE_WIDTH = 4;

        // Vertical distance the warning bubble should be from the status entry
        private const int VIOLATION_VERTICAL_PADDING = 55;

        // Height of the warning bubble
        private const int VIOLATION_BUBBLE_HEIGHT = 70;

        // Padding between the text and the sides of the bubble
        private const int VIOLATION_BUBBLE_HORIZONTAL_PADDING = 30;
        // Pixel size of the warning image
        private const int VIOLATION_IMAGE_SIZE = 40;

        #endregion Constants

        #region Colors

        /// <summary>
        /// These colors are resolved once in the constructor, so resource changes made later do not
        /// reach an existing control. The background color is the only one looked up again on every
        /// paint.
        /// </summary>
        private readonly SKColor _violationColor;

        private readonly SKColor _labelColor;

        private readonly SKColor _gridLineColor;

        private readonly SKColor _barColor;

        private readonly SKColor _activeStatusColor;

        private readonly SKColor _originalEntriesBarColor;

        #endregion Colors

        #region Bindable Properties

        /// <summary>
        /// Read only by DrawViolations, where it adds a text bubble with a warning image above each
        /// violation marker. It starts false.
        /// </summary>
        private bool _labelViolations = false;

        /// <summary>
        ///     Collection containing the user's duty status entries
        /// </summary>
        public static readonly BindableProperty EntriesProperty = BindableProperty.Create(
            propertyName: nameof(Entries),
            returnType: typeof(IEnumerable<IDriverLogEntry>),
            declaringType: typeof(HOSGraphControl),
            defaultValue: null,
            defaultBindingMode: BindingMode.OneWay,
            validateValue: null,
            propertyChanged: GraphPropertyChanged);

        /// <summary>
        ///     Collection containing the user's duty status entries
        /// </summary>
        public IEnumerable<IDriverLogEntry> Entries
        {
            get { return (IEnumerable<IDriverLogEntry>)GetValue(EntriesProperty); }
            set { SetValue(EntriesProperty, value); }
        }

        /// <summary>
        /// A second entry set, filtered to the same day window as Entries. When ShowOriginalEntries
        /// is true it is painted first as translucent bars, so the Entries bars draw over it.
        /// </summary>
        public static readonly BindableProperty OriginalEntriesProperty = BindableProperty.Create(
            propertyName: nameof(OriginalEntries),
            returnType: typeof(IEnumerable<IDriverLogEntry>),
            declaringType: typeof(HOSGraphControl),
            defaultValue: null,
            defaultBindingMode: BindingMode.OneWay,
            validateValue: null,
            propertyChanged: GraphPropertyChanged);

        public IEnumerable<IDriverLogEntry> OriginalEntries
        {
            get { return (IEnumerable<IDriverLogEntry>)GetValue(OriginalEntriesProperty); }
            set { SetValue(OriginalEntriesProperty, value); }
        }

        /// <summary>
        ///     DateTimeOffset containing the current date that the graph should be showing entries for
        /// </summary>
        public static readonly BindableProperty CurrentDateProperty = BindableProperty.Create(
            propertyName: nameof(CurrentDate),
            returnType: typeof(DateTimeOffset),
            declaringType: typeof(HOSGraphControl),
            defaultValue: null,
            defaultBindingMode: BindingMode.OneWay,
            validateValue: null,
            propertyChanged: CurrentDatePropertyChanged);

        /// <summary>
        ///     DateTimeOffset containing the current date that the graph should be showing entries for
        /// </summary>
        public DateTimeOffset CurrentDate
        {
            get { return (DateTimeOffset)GetValue(CurrentDateProperty); }
            set { SetValue(CurrentDateProperty, value); }
        }

        /// <summary>
        /// Exemption periods drawn as striped bars. Only yard move and personal conveyance modes
        /// produce a drawing; other modes are passed over.
        /// </summary>
        public static readonly BindableProperty ClaimedExemptionsProperty = BindableProperty.Create(
            propertyName: nameof(ClaimedExemptions),
            returnType: typeof(IEnumerable<IShiftDutyExemption>),
            declaringType: typeof(HOSGraphControl),
            defaultValue: null,
            defaultBindingMode: BindingMode.OneWay,
            validateValue: null,
            propertyChanged: GraphPropertyChanged);

        public IEnumerable<IShiftDutyExemption> ClaimedExemptions
        {
            get { return (IEnumerable<IShiftDutyExemption>)GetValue(ClaimedExemptionsProperty); }
            set { SetValue(ClaimedExemptionsProperty, value); }
        }

        /// <summary>
        /// A violation is marked only if its timestamp's clock time in the rule zone falls within
        /// the displayed day. Its marker sits on the row of the status change in force at that
        /// instant.
        /// </summary>
        public static readonly BindableProperty ViolationsProperty = BindableProperty.Create(
            propertyName: nameof(Violations),
            returnType: typeof(IEnumerable<IViolationWarningBase>),
            declaringType: typeof(HOSGraphControl),
            defaultValue: null,
            defaultBindingMode: BindingMode.OneWay,
            validateValue: null,
            propertyChanged: GraphPropertyChanged);

        public IEnumerable<IViolationWarningBase> Violations
        {
            get { return (IEnumerable<IViolationWarningBase>)GetValue(ViolationsProperty); }
            set { SetValue(ViolationsProperty, value); }
        }

        /// <summary>
        /// When true, the last bar of Entries is drawn in the active status color. An exemption
        /// starting at or after the last status change also gets its stripe colors swapped.
        /// </summary>
        public static readonly BindableProperty IsActiveShiftProperty = BindableProperty.Create(
            propertyName: nameof(IsActiveShift),
            returnType: typeof(bool),
            declaringType: typeof(HOSGraphControl),
            defaultValue: null,
            defaultBindingMode: BindingMode.OneWay,
            validateValue: null,
            propertyChanged: GraphPropertyChanged);

        public bool IsActiveShift
        {
            get { return (bool)GetValue(IsActiveShiftProperty); }
            set { SetValue(IsActiveShiftProperty, value); }
        }

        public static BindableProperty ShowOriginalEntriesProperty = BindableProperty.Create(
            propertyName: nameof(ShowOriginalEntries),
            returnType: typeof(bool),
            declaringType: typeof(HOSGraphControl),
            defaultValue: null,
            defaultBindingMode: BindingMode.OneWay,
            validateValue: null,
            propertyChanged: GraphPropertyChanged);

        public bool ShowOriginalEntries
        {
            get { return (bool)GetValue(ShowOriginalEntriesProperty); }
            set { SetValue(ShowOriginalEntriesProperty, value); }
        }

        /// <summary>
        /// Used only when Entries has no status change before the day start. It becomes a synthetic
        /// first entry so the day's line does not begin blank.
        /// </summary>
        public static BindableProperty PrecedingDutyStatusProperty = BindableProperty.Create(
            propertyName: nameof(PrecedingDutyStatus),
            returnType: typeof(HosOperatorDutyStatus?),
            declaringType: typeof(HOSGraphControl),
            defaultValue: null,
            defaultBindingMode: BindingMode.OneWay,
            validateValue: null,
            propertyChanged: GraphPropertyChanged);

        public HosOperatorDutyStatus? PrecedingDutyStatus
        {
            get { return (HosOperatorDutyStatus?)GetValue(PrecedingDutyStatusProperty); }
            set { SetValue(PrecedingDutyStatusProperty, value); }
        }

        /// <summary>
        /// Clock time in the rule zone at which the displayed day begins; TimeSpanToPosition maps
        /// it to the left edge. This is a plain property, so assigning it does not repaint.
        /// CurrentDatePropertyChanged assigns it and then invalidates the surface.
        /// </summary>
        public TimeSpan DayStartTime { get; set; }

        /// <summary>
        /// Shared by every instance of the control. It supplies the day start time and the rule set
        /// whose time zone turns timestamps into clock times on the chart.
        /// </summary>
        public static IHosRulesService RulesService;

        #endregion Bindable Properties

        public HOSGraphControl()
        {
            InitializeComponent();

            // Each color falls back to a fixed value when the application resource is missing.
            // Bars and grid lines use the same resource key, as do labels and the active status.
            _violationColor = (ResourceExtensions.GetResource<Color>(Application.Current, "HOS_Violation_Color", Color.Red)).ToSKColor();
            _barColor = (ResourceExtensions.GetResource<Color>(Application.Current, "IS_Blue", Color.AliceBlue)).ToSKColor();
            _labelColor = (ResourceExtensions.GetResource<Color>(Application.Current, "IS_OffWhite", Color.White)).ToSKColor();
            _gridLineColor = (ResourceExtensions.GetResource<Color>(Application.Current, "IS_Blue", Color.White)).ToSKColor();
            _activeStatusColor = (ResourceExtensions.GetResource<Color>(Application.Current, "IS_OffWhite", Color.White)).ToSKColor();
            _originalEntriesBarColor = (ResourceExtensions.GetResource<Color>(Application.Current, "IS_Red", Color.Red)).ToSKColor();
            // Alpha 77 of 255 is about 30% opacity. This lets the original bars show through
            // behind the current bars painted over them.
            _originalEntriesBarColor = new SKColor(_originalEntriesBarColor.Red, _originalEntriesBarColor.Green, _originalEntriesBarColor.Blue, 77);
        }

        /// <summary>
        /// Shared change handler for the bindable properties. It only schedules a repaint, and
        /// PaintSurface rereads all property values when it draws.
        /// </summary>
        private static void GraphPropertyChanged(BindableObject sender, object newValue, object oldValue)
        {
            if (sender is HOSGraphControl graph)
            {
                graph.skCanvasView.InvalidateSurface();
            }
        }

        /// <summary>
        /// The handler is async void, so the repaint happens after the awaited day start arrives,
        /// not when CurrentDate is set. If RulesService is null, DayStartTime keeps its old value
        /// and no repaint is requested.
        /// </summary>
        private static async void CurrentDatePropertyChanged(BindableObject sender, object newValue, object oldValue)
        {
            if (sender is HOSGraphControl graph && RulesService != null)
            {
                graph.DayStartTime = await RulesService.GetDayStartTimeAsync(graph.CurrentDate.Date);
                graph.skCanvasView.InvalidateSurface();
            }
        }

        /// <summary>
        /// IsEnabled is not a property of this class, but it decides whether PaintSurface draws
        /// entries and violations. The override therefore forces a repaint when it changes.
        /// </summary>
        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == "IsEnabled")
            {
                skCanvasView.InvalidateSurface();
            }
        }

        private void PaintSurface(object sender, SKPaintSurfaceEventArgs args)
        {
            var surface = args.Surface;
            var canvas = surface.Canvas;
            var width = args.Info.Width;
            var height = args.Info.Height;

            // Clearing first means nothing from an earlier paint survives, even where the
            // background rectangle would not cover it.
            canvas.Clear();

            DrawBackground(canvas, width, height);
            DrawHorizontalGraphLines(canvas, width, height);
            DrawVerticalGraphLines(canvas, width, height);
            DrawYAxisGraphText(canvas, width, height);
            DrawXAxisGraphText(canvas, width, height);

            // When the view is disabled, only the empty grid and labels are shown. Violations are
            // painted after entries so their markers sit on top of the bars.
            if (IsEnabled)
            {
                DrawStatusEntries(canvas, width, height);
                DrawViolations(canvas, width, height);
            }
        }

        #region DrawingMethods

        /// <summary>
        /// DateTimeOffset.MinValue is returned unchanged, because shifting it into a zone behind
        /// UTC would fall below the smallest representable value. Any other conversion error is
        /// logged, and the input is returned with its own offset, so the instant is the same but
        /// the clock time may not be in the rule zone.
        /// </summary>
        private DateTimeOffset TryConvertTime(DateTimeOffset dateTimeOffset, TimeZoneInfo destinationTimeZone)
        {
            try
            {
                if (dateTimeOffset == DateTimeOffset.MinValue)
                {
                    return DateTimeOffset.MinValue;
                }

                return TimeZoneInfo.ConvertTime(dateTimeOffset, destinationTimeZone);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return dateTimeOffset;
            }
        }

        /// <summary>
        /// Fills the whole canvas, including the margins. The paint call order makes this the
        /// bottom layer.
        /// </summary>
        private void DrawBackground(SKCanvas canvas, int width, int height)
        {
            using (var paint = new SKPaint())
            {
                paint.Color = (ResourceExtensions.GetResource<Color>(Application.Current, "HOS_Graph_Background", Color.DarkGray)).ToSKColor();
                canvas.DrawRect(new SKRect(0, 0, width, height), paint);
            }
        }

        private void DrawHorizontalGraphLines(SKCanvas canvas, int width, int height)
        {
            using (var paintLines = new SKPaint())
            {
                // The lines start after the label column at x = 100 and run to the canvas's right
                // edge. That is past the last hour line, which sits at width - 60.
                int drawingWidth = width - LEFT_MARGIN - Y_AXIS_TEXT_WIDTH;
                // The usable height minus the x-axis label band and one margin is split into five
                // parts, and rows sit at 1 to 4 parts. For a height of 590 that gives (590 - 60 -
                // 30) / 5 = 100, putting rows at y = 100, 200, 300 and 400.
                float barVerticalSpacing = (height - X_AXIS_TEXT_HEIGHT - VERTICAL_MARGIN) / 5f;

                paintLines.Color = _gridLineColor;
                canvas.DrawRect(LEFT_MARGIN + Y_AXIS_TEXT_WIDTH, 1 * barVerticalSpacing, drawingWidth, 1, paintLines);
                canvas.DrawRect(LEFT_MARGIN + Y_AXIS_TEXT_WIDTH, 2 * barVerticalSpacing, drawingWidth, 1, paintLines);
                canvas.DrawRect(LEFT_MARGIN + Y_AXIS_TEXT_WIDTH, 3 * barVerticalSpacing, drawingWidth, 1, paintLines);
                canvas.DrawRect(LEFT_MARGIN + Y_AXIS_TEXT_WIDTH, 4 * barVerticalSpacing, drawingWidth, 1, paintLines);
            }
        }

        /// <summary>
        /// One line per hour across the bar area, on the same hour scale as the x-axis labels;
        /// the lines from midnight, noon and the day's end are drawn twice as wide.
        /// </summary>
        private void DrawVerticalGraphLines(SKCanvas canvas, int width, int height)
        {
            using (var paintLines = new SKPaint())
            {
                float startX = LEFT_MARGIN + Y_AXIS_TEXT_WIDTH;
                float endX = startX + RIGHT_MARGIN;
                // The day spans width - 160 pixels. For a 1120-pixel canvas that is 960 / 24 = 40
                // pixels per hour, matching TimeSpanToPosition and the x-axis labels.
                float horizontalHourSpacing = (width - endX) / 24;
                float barVerticalSpacing = (height - X_AXIS_TEXT_HEIGHT - VERTICAL_MARGIN) / 5f;
                float top = 1 * barVerticalSpacing;
                // The hour lines run between the centres of the top and bottom rows, not the full
                // bar height.
                float bottom = 4 * barVerticalSpacing;

                paintLines.Color = _gridLineColor;
                for (int hour = 0; hour <= 24; hour++)
                {
                    // The hour index counts from the day start. The wider lines therefore fall 0,
                    // 12 and 24 hours after DayStartTime, which are midnight and noon only when
                    // the day starts at midnight.
                    float lineWidth = hour % 12 == 0 ? 2 : 1;
                    canvas.DrawRect(hour * horizontalHourSpacing + startX, top, lineWidth, bottom - top, paintLines);
                }
            }
        }

        private void DrawYAxisGraphText(SKCanvas canvas, int width, int height)
        {
            float barVerticalSpacing = (height - X_AXIS_TEXT_HEIGHT - VERTICAL_MARGIN) / 5f;
            // Row order from top to bottom is off duty, sleeper berth, driving, on duty. This must
            // match GetStatusVerticalPositions, or the bars will sit beside the wrong labels.
            DrawVerticallyCenteredText(canvas, Y_AXIS_TEXT_SIZE, LEFT_MARGIN, 1 * barVerticalSpacing, Strings.GraphView_Label_OffDuty, _labelColor);
            DrawVerticallyCenteredText(canvas, Y_AXIS_TEXT_SIZE, LEFT_MARGIN, 2 * barVerticalSpacing, Strings.GraphView_Label_SleeperBerth, _labelColor);
            DrawVerticallyCenteredText(canvas, Y_AXIS_TEXT_SIZE, LEFT_MARGIN, 3 * barVerticalSpacing, Strings.GraphView_Label_Driving, _labelColor);
            DrawVerticallyCenteredText(canvas, Y_AXIS_TEXT_SIZE, LEFT_MARGIN, 4 * barVerticalSpacing, Strings.GraphView_Label_OnDuty, _labelColor);
        }

        private void DrawXAxisGraphText(SKCanvas canvas, int width, int height)
        {
            float startX = LEFT_MARGIN + Y_AXIS_TEXT_WIDTH;
            float endX = startX + RIGHT_MARGIN;
            float horizontalHourSpacing = (width - endX) / 24;
            // Minutes are dropped, so the labels always show whole hours. A 06:30 start is labeled
            // as 06:00, while bars are placed from 06:30.
            TimeSpan midnight = new TimeSpan(DayStartTime.Hours, 0, 0);

            for (int hour = 0; hour <= 24; hour++)
            {
                // The sum can pass 24 hours. For example, start hour 6 with index 20 gives 26,
                // which TimeSpanToString turns into "2".
                TimeSpan currentHour = midnight.Add(TimeSpan.FromHours(hour));
                DrawHorizontallyCenteredText(
                    canvas,
                    X_AXIS_TEXT_SIZE,
                    hour * horizontalHourSpacing + startX,
                    height - VERTICAL_MARGIN,
                    TimeSpanToString(currentHour),
                    _labelColor);
            }
        }

        private void DrawStatusEntries(SKCanvas canvas, int width, int height)
        {
            var rules = RulesService.GetCurrentRuleSet();
            var ruleSetTimezone = rules.TimeZoneInfo;

            // Gets the start/end DateTimes in the rule timezone
            DateTime currentDayStart = CurrentDate.Date.Add(DayStartTime);
            // Both bounds are clock times on the displayed date, shifted by the day start. For
            // example, with CurrentDate on the 10th and DayStartTime 06:00, the window runs from
            // 06:00 on the 10th to 06:00 on the 11th.
            DateTime currentDayEnd = currentDayStart.AddDays(1);

            // When CurrentDate holds its default date, the window is built on today's date from
            // the device's local clock instead.
            if (CurrentDate.Date == DateTime.MinValue)
            {
                currentDayStart = DateTimeOffset.Now.Date.Add(DayStartTime);
                currentDayEnd = currentDayStart.AddDays(1);
            }

            var currentDayStartDateTimeOffset = new DateTimeOffset(currentDayStart, ruleSetTimezone.GetUtcOffset(currentDayStart));

            // The end takes the offset in force at the day start as well, so the two bounds are
            // always exactly 24 hours apart, even on a day when the zone's offset changes.
            var currentDayEndDateTimeOffset = new DateTimeOffset(currentDayEnd, ruleSetTimezone.GetUtcOffset(currentDayStart));

            // entries in the current day
            var currentDayEntries = Entries?
                .Where(x => x.EventType == HosEventType.OperatorDutyStatusChange)
                .Where(x =>
                {
                    // DateTimeOffset comparisons use the instant, so the conversion does not
                    // change which entries pass. Only duty status changes are kept, and they are
                    // sorted oldest first, as PaintStatusEntries needs.
                    var convertedTime = TryConvertTime(x.EventOccurredOn, ruleSetTimezone);
                    // The end bound is exclusive, so an entry exactly at the next day's start
                    // belongs to the next day only.
                    return convertedTime >= currentDayStartDateTimeOffset && convertedTime < currentDayEndDateTimeOffset;
                }).OrderBy(x => x.EventOccurredOn).ToList() ?? new List<IDriverLogEntry>();

            // The same window and ordering as above, applied to OriginalEntries. A null source
            // becomes an empty list.
            var currentDayOriginalEntries = OriginalEntries?
                .Where(x => x.EventType == HosEventType.OperatorDutyStatusChange)
                .Where(x =>
                {
                    var convertedTime = TryConvertTime(x.EventOccurredOn, ruleSetTimezone);
                    return convertedTime >= currentDayStartDateTimeOffset && convertedTime < currentDayEndDateTimeOffset;
                }).OrderBy(x => x.EventOccurredOn).ToList() ?? new List<IDriverLogEntry>();

            // gets the last entry before/on the start of the current day
            var lastEntryPriorToCurrentDay = Entries?
                .Where(x => x.EventType == HosEventType.OperatorDutyStatusChange)
                .Where(x => TryConvertTime(x.EventOccurredOn, ruleSetTimezone) < currentDayStartDateTimeOffset)
                .OrderByDescending(x => x.EventOccurredOn)
                .FirstOrDefault();

            // adds the last entry prior to the current day (or a new entry if there isn't one).
            // this is mostly a just in case as the driver should always at least have an automatically
            // logged ON_DUTY status and since we are taking the most recent duty status every time
            // the driver logs on to the eld, they should always have an automatically logged status
            // at the beginning of each day
            if (lastEntryPriorToCurrentDay != null)
            {
                // The same carried-over entry from Entries heads both lists, so both drawings
                // begin the day in the same status.
                currentDayEntries.Insert(0, lastEntryPriorToCurrentDay);
                currentDayOriginalEntries.Insert(0, lastEntryPriorToCurrentDay);
            }
            else if (PrecedingDutyStatus.HasValue)
            {
                // The synthetic entry uses MinValue for its time. In PaintStatusEntries that time
                // is earlier than the day start, so its bar is pinned to the left edge of the day.
                var precedingDutyEntry = new CreatedDriverLogEntry()
                {
                    EventOccurredOn = DateTimeOffset.MinValue,
                    Status = PrecedingDutyStatus.Value
                };

                // The synthetic entry is skipped when the list's first entry passes
                // HasEntryAtStartTime. That check is made separately for each list, so the two
                // lists can end up differing at their head.
                if (!HasEntryAtStartTime(currentDayEntries, ruleSetTimezone))
                {
                    currentDayEntries.Insert(0, precedingDutyEntry);
                }

                if (!HasEntryAtStartTime(currentDayOriginalEntries, ruleSetTimezone))
                {
                    currentDayOriginalEntries.Insert(0, precedingDutyEntry);
                }
            }

            // Originals are painted before current entries and without the active color, so the
            // current bars cover them wherever both exist.
            if (ShowOriginalEntries && currentDayOriginalEntries.Any())
            {
                PaintStatusEntries(currentDayOriginalEntries, _originalEntriesBarColor, false, canvas, ruleSetTimezone, width, height);
            }

            PaintStatusEntries(currentDayEntries, _barColor, true, canvas, ruleSetTimezone, width, height);

            if (ClaimedExemptions != null)
            {
                foreach (var exemption in ClaimedExemptions)
                {
                    // Exemption start times before the day start are pinned to the left edge of
                    // the chart.
                    var startDateTime = TryConvertTime(exemption.StartTimestampUtc, ruleSetTimezone);
                    float xStart;
                    if (startDateTime >= currentDayStartDateTimeOffset)
                    {
                        xStart = TimeSpanToPosition(startDateTime.TimeOfDay, width);
                    }
                    else
                    {
                        xStart = LEFT_MARGIN + Y_AXIS_TEXT_WIDTH;
                    }

                    float xEnd;
                    // An open-ended exemption has no overlap check. It extends to the current time
                    // when the displayed date is today in the rule zone; otherwise it extends to
                    // the right edge at width - 60.
                    if (exemption.EndTimestampUtc == null)
                    {
                        var convertedCurrentDateTime = TryConvertTime(DateTimeOffset.UtcNow, ruleSetTimezone);
                        if (CurrentDate.Date == convertedCurrentDateTime.Date)
                        {
                            xEnd = TimeSpanToPosition(convertedCurrentDateTime.TimeOfDay, width);
                        }
                        else
                        {
                            xEnd = width - RIGHT_MARGIN;
                        }
                    }
                    else
                    {
                        var endDateTime = TryConvertTime((DateTimeOffset)exemption.EndTimestampUtc, ruleSetTimezone);
                        // Closed exemptions that do not touch the day window are skipped. Both
                        // ends are inclusive, so an exemption ending exactly at the day start
                        // still passes.
                        if (!(startDateTime <= currentDayEndDateTimeOffset && currentDayStartDateTimeOffset <= endDateTime))
                        {
                            continue;
                        }

                        // An end after the day end is clipped to the right edge of the chart.
                        if (endDateTime <= currentDayEndDateTimeOffset)
                        {
                            xEnd = TimeSpanToPosition(endDateTime.TimeOfDay, width);
                        }
                        else
                        {
                            xEnd = width - RIGHT_MARGIN;
                        }
                    }

                    // The last status of the displayed day decides whether this exemption is the
                    // current one. For an edited entry, its Original's time is used instead.
                    var lastStatus = currentDayEntries?.LastOrDefault();
                    if (lastStatus is DriverLogEntryWithOriginal editedEntry && editedEntry.Original != null)
                    {
                        lastStatus = editedEntry.Original;
                    }

                    // If there is no last status, the lifted comparison with null is false, so the
                    // stripes use the inactive colors.
                    var isActive = exemption.StartTimestampUtc >= lastStatus?.EventOccurredOn && IsActiveShift;

                    var verticalPositions = GetStatusVerticalPositions(height);
                    // Yard move stripes sit on the on duty row and personal conveyance stripes on
                    // the off duty row. Each stripe is centred on the row like the bars, 25 pixels
                    // above and below.
                    if (exemption.ExemptionMode.GetValueOrDefault() == HosDutyExemption.YardMove)
                    {
                        DrawStripedRectangle(
                            canvas,
                            xStart,
                            verticalPositions[HosOperatorDutyStatus.OnDuty] - BAR_HEIGHT / 2,
                            xEnd - xStart,
                            BAR_HEIGHT,
                            isActive);
                    }
                    else if (exemption.ExemptionMode.GetValueOrDefault() == HosDutyExemption.PersonalConveyance)
                    {
                        DrawStripedRectangle(
                            canvas,
                            xStart,
                            verticalPositions[HosOperatorDutyStatus.OffDuty] - BAR_HEIGHT / 2,
                            xEnd - xStart,
                            BAR_HEIGHT,
                            isActive);
                    }
                }
            }
        }

        /// <summary>
        /// Draws one status list as a step line. Each entry gets a horizontal bar on its status
        /// row, from its own time to the next entry's time, and a vertical link from the previous
        /// row. The list must be sorted ascending, with any carried-over entry first.
        /// </summary>
        private void PaintStatusEntries(
            List<IDriverLogEntry> entries,
            SKColor color,
            bool drawStatusColors,
            SKCanvas canvas,
            TimeZoneInfo ruleSetTimezone,
            int width,
            int height)
        {
            float? prevStatusHeight = null;
            // The current time in the rule zone decides where the last bar of today stops.
            var convertedCurrentDateTime = TryConvertTime(DateTimeOffset.UtcNow, ruleSetTimezone);
            using (var paintStatus = new SKPaint())
            {
                paintStatus.Color = color;
                for (var i = 0; i < entries.Count(); i++)
                {
                    var driverLogEntry = entries.ElementAt(i);
                    var convertedStatusDateTime = TryConvertTime(driverLogEntry.EventOccurredOn, ruleSetTimezone);

                    // The row comes from the entry's EventCode cast to the duty status enum. A
                    // code missing from the position map makes the dictionary indexer throw
                    // KeyNotFoundException.
                    float statusOffsetY = GetStatusVerticalPositions(height)[(HosOperatorDutyStatus)driverLogEntry.EventCode];
                    float xStart = TimeSpanToPosition(convertedStatusDateTime.TimeOfDay, width);
                    float xEnd = 0;

                    // if the status entry is earlier than the current day's start then the duty status entry
                    // has carried over from the previous day's entries
                    if (convertedStatusDateTime.DateTime < CurrentDate.Date.Add(DayStartTime))
                    {
                        xStart = TimeSpanToPosition(DayStartTime, width);
                    }

                    // if its the last entry in the day, we fill until the current time or the full width
                    if (i == entries.Count() - 1)
                    {
                        if (CurrentDate.Date == convertedCurrentDateTime.Date)
                        {
                            xEnd = TimeSpanToPosition(convertedCurrentDateTime.TimeOfDay, width);
                        }
                        else
                        {
                            xEnd = width - RIGHT_MARGIN;
                        }
                    }
                    else
                    {
                        // we need to end the segment at the next entry's date
                        var nextDriverLogEntry = entries.ElementAt(i + 1);
                        var convertedNextStatusDateTime = TryConvertTime(nextDriverLogEntry.EventOccurredOn, ruleSetTimezone);
                        // The next entry's position is the end, so consecutive bars meet without
                        // gaps or overlap.
                        xEnd = TimeSpanToPosition(convertedNextStatusDateTime.TimeOfDay, width);
                    }

                    // draws a vertical line from the last entry to the current entry
                    if (prevStatusHeight != null)
                    {
                        // The link spans from the higher row's bar top to the lower row's bar
                        // bottom. For rows at 200 and 400 it runs from y = 175 with height 400 -
                        // 200 + 50 = 250, ending at 425.
                        canvas.DrawRect(xStart, Math.Min(statusOffsetY, (float)prevStatusHeight) - BAR_HEIGHT / 2, TRANSITION_WIDTH, Math.Max(statusOffsetY, (float)prevStatusHeight) - Math.Min(statusOffsetY, (float)prevStatusHeight) + BAR_HEIGHT, paintStatus);
                    }

                    // The row is remembered after the link is drawn, so the first entry of a list
                    // never gets a link.
                    prevStatusHeight = statusOffsetY;

                    // The color switches after the link is drawn, so the link into the last status
                    // keeps the bar color. Only the final bar is drawn in the active color.
                    if (i == entries.Count() - 1 && IsActiveShift && drawStatusColors)
                    {
                        paintStatus.Color = _activeStatusColor;
                    }

                    // Width is clamped at zero, so a segment whose end maps left of its start is
                    // drawn with no width rather than backwards.
                    canvas.DrawRect(xStart, statusOffsetY - BAR_HEIGHT / 2, Math.Max(0, xEnd - xStart), BAR_HEIGHT, paintStatus);
                }
            }
        }

        private void DrawViolations(SKCanvas canvas, int width, int height)
        {
            var rules = RulesService.GetCurrentRuleSet();
            var ruleSetTimezone = rules.TimeZoneInfo;

            // gets the start and end of the current graph date as clock times in the rule zone,
            // compared with the violations' clock times in that zone
            var statusVerticalPositions = GetStatusVerticalPositions(height);
            var currentDateTime = TryConvertTime(DateTimeOffset.UtcNow, ruleSetTimezone);

            DateTime startDateTime = CurrentDate.Date.Add(DayStartTime);
            // Unlike the status entries, this window compares plain clock times and includes its
            // end. A violation exactly at the next day start is therefore marked, at the left
            // edge, because that time maps to DayStartTime.
            DateTime endDateTime = startDateTime.AddDays(1);

            // gets the violations that have a timestamp between the start and end of the current day
            var violationsOnCurrentDate = Violations?
                .Where(x =>
                {
                    // A missing timestamp is treated as MinValue. Its clock time is before any day
                    // start, so the violation is left out.
                    var convertedTimestamp = TryConvertTime(x.Timestamp ?? DateTimeOffset.MinValue, ruleSetTimezone);
                    return convertedTimestamp.DateTime >= startDateTime
                        && convertedTimestamp.DateTime <= endDateTime;
                }).OrderBy(x => x.Timestamp).ToList()
                ?? new List<IViolationWarningBase>();

            using (var paintStatus = new SKPaint())
            {
                paintStatus.TextSize = 35;
                foreach (var violation in violationsOnCurrentDate)
                {
                    var convertedViolationTimestamp = TryConvertTime(violation.Timestamp ?? DateTimeOffset.MinValue, ruleSetTimezone);
                    float violationXPosition = TimeSpanToPosition(convertedViolationTimestamp.TimeOfDay, width);

                    // finds the entry that occurred at/precedes the time of the violation
                    var correspondingEntry = Entries?
                        .Where(entry => entry.EventType == HosEventType.OperatorDutyStatusChange)
                        .OrderBy(entry => entry.EventOccurredOn)
                        .LastOrDefault(entry => entry.EventOccurredOn <= violation.Timestamp);

                    // calculates the violation y position
                    float violationYPosition = statusVerticalPositions[((HosOperatorDutyStatus?)correspondingEntry?.EventCode) ?? HosOperatorDutyStatus.OnDuty];

                    // The color is reset on every pass because the label code below leaves the
                    // paint white for the next violation.
                    paintStatus.Color = _violationColor;
                    canvas.DrawRect(
                        violationXPosition,
                        violationYPosition - BAR_HEIGHT / 2,
                        VIOLATION_LINE_WIDTH,
                        BAR_HEIGHT,
                        paintStatus);

                    if (_labelViolations)
                    {
                        var text = " " + EnumHelpers.ToString(violation.ViolationType);
                        var textRect = new SKRect();
                        paintStatus.MeasureText(text, ref textRect);

                        // The bubble width is the measured text's right bound, plus the 40-pixel
                        // image, plus 30 pixels of padding. The bubble is centred on the marker's
                        // x and on y = 55, so it is 70 pixels tall from y = 20 to 90.
                        float textRight = textRect.Right + VIOLATION_IMAGE_SIZE;

                        // calculates the bubble's color and label
                        SKRect violationBubble = SKRect.Create(textRight + VIOLATION_BUBBLE_HORIZONTAL_PADDING, VIOLATION_BUBBLE_HEIGHT);
                        violationBubble.Offset(violationXPosition - (violationBubble.Width / 2), VIOLATION_VERTICAL_PADDING - (violationBubble.Height / 2));

                        // draws the bubble
                        canvas.DrawRoundRect(new SKRoundRect(violationBubble, VIOLATION_BUBBLE_HEIGHT / 4), paintStatus);

                        // draws the warning symbol image
                        const string warningSymbolFilePath = "DALSAFEN.Mobile.Modules.HoursOfService.App.warning.png";
                        // The warning image is loaded from the assembly's embedded resources and
                        // decoded and resized to 40 by 40 for each labeled violation.
                        using (var stream = GetType().GetTypeInfo().Assembly.GetManifestResourceStream(warningSymbolFilePath))
                        {
                            var bitmap = SKBitmap.Decode(stream).Resize(new SKSizeI(VIOLATION_IMAGE_SIZE, VIOLATION_IMAGE_SIZE), SKFilterQuality.High);
                            // The image's left side sits half the text-plus-image width left of
                            // the marker, and it is vertically centred on y = 55.
                            canvas.DrawBitmap(bitmap, violationXPosition - (textRight / 2), (VIOLATION_VERTICAL_PADDING - (VIOLATION_IMAGE_SIZE / 2)));
                        }

                        // draws the violation text
                        paintStatus.Color = SKColors.White;
                        paintStatus.TextAlign = SKTextAlign.Center;
                        // The text is centred 20 pixels right of the marker, beside the image. The
                        // measured top is negative, so subtracting half of it moves the baseline
                        // down to centre the text on y = 55.
                        canvas.DrawText(text, violationXPosition + VIOLATION_IMAGE_SIZE / 2, VIOLATION_VERTICAL_PADDING - textRect.Top / 2, paintStatus);
                    }
                }
            }
        }

        #endregion DrawingMethods

        #region PositionCalculations

        /// <summary>
        ///     Calculates the x position that that corresponds to the time of day
        /// </summary>
        /// <param name="timeSpan">TimeSpan containing the time of day</param>
        /// <param name="width">The canvas width</param>
        /// <returns>The x position of the timespan</returns>
        private float TimeSpanToPosition(TimeSpan timeSpan, int width)
        {
            float startX = LEFT_MARGIN + Y_AXIS_TEXT_WIDTH;
            float endX = startX + RIGHT_MARGIN;
            float drawingWidth = width - endX;
            // Clock times before the day start belong to the day's second calendar date, so a day
            // is added. For example, with a 06:00 start, 03:00 becomes 27:00, which is 21 hours
            // in. On a 960-pixel span that gives 100 + 0.875 × 960 = 940.
            if (timeSpan < DayStartTime)
            {
                timeSpan = timeSpan.Add(TimeSpan.FromDays(1));
            }

            var percentageOfDay = (float)(timeSpan - DayStartTime).TotalHours / 24;
            // The result runs from startX = 100 at the day start toward width - 60 at 24 hours. A
            // time equal to DayStartTime always maps to the left edge.
            return startX + (percentageOfDay * drawingWidth);
        }

        /// <summary>
        ///     Maps duty status to the Y position
        /// </summary>
        /// <param name="canvasHeight">canvases height</param>
        /// <returns>dictionary mapping status entries to y heights</returns>
        private
            Dictionary<HosOperatorDutyStatus, float> GetStatusVerticalPositions(float canvasHeight)
        {
            // Same five-part split as the grid and labels, so bars, grid lines and row labels line
            // up.
            float barVerticalSpacing = (canvasHeight - X_AXIS_TEXT_HEIGHT - VERTICAL_MARGIN) / 5;
            return new Dictionary<HosOperatorDutyStatus, float>()
            {
                { default(HosOperatorDutyStatus), 1 * barVerticalSpacing },
                { HosOperatorDutyStatus.OffDuty, 1 * barVerticalSpacing },
                { HosOperatorDutyStatus.SleeperBerth, 2 * barVerticalSpacing },
                { HosOperatorDutyStatus.Driving, 3 * barVerticalSpacing },
                { HosOperatorDutyStatus.OnDuty, 4 * barVerticalSpacing }
            };
        }

        #endregion PositionCalculations

        #region HelperDrawingMethods

        private void DrawStripedRectangle(SKCanvas canvas, float x, float y, float w, float h, bool isActive = false)
        {
            using (var paint = new SKPaint())
            {
                SKRect rectBounds = SKRect.Create(new SKPoint(x, y), new SKSize(w, h));
                // The gradient runs diagonally from the left middle to half the height across at
                // the bottom. With repeat tiling, this forms slanted stripes about 35 pixels apart
                // for a 50-pixel bar.
                SKPoint gradientStart = new SKPoint(rectBounds.Left, rectBounds.Top + (rectBounds.Height / 2));
                SKPoint gradientEnd = new SKPoint(rectBounds.Left + (rectBounds.Height / 2), rectBounds.Bottom);
                // Active stripes swap the two colors so the current exemption stands out from past
                // ones.
                if (!isActive)
                {
                    paint.Shader = SKShader.CreateLinearGradient(gradientStart, gradientEnd, new[] { _labelColor, _barColor }, new[] { .1f, .8f }, SKShaderTileMode.Repeat);
                }
                else
                {
                    paint.Shader = SKShader.CreateLinearGradient(gradientStart, gradientEnd, new[] { _barColor, _labelColor }, new[] { .1f, .8f }, SKShaderTileMode.Repeat);
                }

                canvas.DrawRect(rectBounds, paint);
            }
        }

        private bool HasEntryAtStartTime(IEnumerable<IDriverLogEntry> entries, TimeZoneInfo rulesTimeZone)
        {
            // Only the first entry is checked. A null or empty list returns false, which lets the
            // synthetic preceding entry be added.
            var timestampOfFirstEntry = entries?.FirstOrDefault()?.EventOccurredOn;
            if (timestampOfFirstEntry != null)
            {
                // This is true when the first entry's own clock time plus the rule zone's offset
                // at that instant is zero. For example, 05:00 at offset +00:00 with a zone offset
                // of -05:00 gives 05:00 - 05:00 = 0.
                return (timestampOfFirstEntry.Value.TimeOfDay + rulesTimeZone.GetUtcOffset(timestampOfFirstEntry.Value) == TimeSpan.Zero);
            }

            return false;
        }

        private static void DrawVerticallyCenteredText(SKCanvas canvas, int textSize, float x, float y, string text, SKColor color)
        {
            using (var paintText = new SKPaint())
            {
                paintText.Color = color;
                paintText.TextSize = textSize;
                var textBounds = new SKRect();
                paintText.MeasureText(text, ref textBounds);
                // Moves x to the label column's right end, minus the margin, then subtracts the
                // text width so each label ends at the same x.
                x += Y_AXIS_TEXT_WIDTH - TEXT_RIGHT_MARGIN;
                x -= textBounds.Width;
                // Half the text height is added to the row's y so the baseline drops and the text
                // sits centred on the row line.
                canvas.DrawText(text, x, y + textBounds.Height / 2, paintText);
            }
        }

        private static void DrawHorizontallyCenteredText(SKCanvas canvas, int textSize, float x, float y, string text, SKColor color)
        {
            using (var paintText = new SKPaint())
            {
                paintText.Color = color;
                paintText.TextSize = textSize;
                paintText.TextAlign = SKTextAlign.Right;
                var textBounds = new SKRect();
                paintText.MeasureText(text, ref textBounds);
                // Right alignment combined with an anchor half the text width to the right centres
                // the label on x, over its hour line.
                canvas.DrawText(text, x + textBounds.Width / 2, y, paintText);
            }
        }

        private string TimeSpanToString(TimeSpan timeSpan)
        {
            // Hours from the day start can run from 0 to 47. 0 and 24 give the midnight text and
            // 12 gives noon. Any other value is taken modulo 12, so 26 shows "2" and 36 shows "0".
            int hours = (int)timeSpan.TotalHours;
            if ((hours == 0) || (hours == 24))
            {
                return Strings.GraphView_Midnight;
            }
            if (hours == 12)
            {
                return Strings.GraphView_Noon;
            }
            return (hours % 12).ToString();
        }

        #endregion HelperDrawingMethods
    }
}
