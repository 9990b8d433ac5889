/*
 * Describes one list panel of the safety score screen: a column index, a title, two column headers
 * and the name/count rows. Each value is kept through the base class's GetValue and SetValue.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using DALSAFEN.Mobile.Modules.Safety.Common.Models;
using DALSAFEN.Shared.Mobile.Framework;

namespace DALSAFEN.Mobile.Modules.Safety.App.ViewModels
{
    public class OperatorSafetyViewModel : NotifyPropertyChangedBase
    {
        /// <summary>
        /// Copies the given rows into a new ObservableCollection, so later changes to the source
        /// sequence are not seen. A null sequence makes that constructor throw, and
        /// SafetyScoreState passes an empty list in its place.
        /// </summary>
        public OperatorSafetyViewModel(IEnumerable<INamedCount> data)
        {
            Data = new ObservableCollection<INamedCount>(data);
        }
        public int Column
        {
            get => GetValue<int>();
            set => SetValue(value);
        }

        public string Title
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        public string Header1
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        public string Header2
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        public ObservableCollection<INamedCount> Data
        {
            get => GetValue<ObservableCollection<INamedCount>>();
            set => SetValue(value);
        }
    }
}
