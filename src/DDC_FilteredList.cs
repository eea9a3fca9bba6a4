/*
 * Splits the display controls published by a DisplayControlWrapper into a shown list and a hidden
 * list for the UI. The available controls arrive through a binding on the wrapper's
 * DisplayControls dictionary. Every change to that value, to the visible-key list or to restored
 * settings ends in UpdateAvailableList, which rebuilds both observable collections from scratch.
 * The visible-key list is the only filter state, and an empty list means every available control
 * is shown. SaveSettings and LoadSettings persist that list as nested properties of a saved child
 * window.
 */
using System.Windows.Forms;
using Cal.CalIO;
using CalAppPlatform;
using CalBinding;
using System.Collections.ObjectModel;
using System.Linq;
using System.Collections.Generic;
using System.Collections.Specialized;
using System;

namespace CalMAN_Workflow
{
    public class DDC_FilteredList : SimpleDependencyObject
    {
        /// <summary>
        /// Writable collections that UpdateAvailableList rewrites; outside code sees them only
        /// through the read-only views below, which wrap these same instances.
        /// </summary>
        readonly Cal.CalIO.ObservableRangeCollection<KeyValuePair<string, Cal.CalIO.DynamicControl>> _FilteredDisplayControls;
        readonly Cal.CalIO.ObservableRangeCollection<KeyValuePair<string, Cal.CalIO.DynamicControl>> _HiddenDisplayControls;

        public ReadOnlyObservableCollection<KeyValuePair<string, Cal.CalIO.DynamicControl>> FilteredDisplayControls { get; private set; }
        public ReadOnlyObservableCollection<KeyValuePair<string, Cal.CalIO.DynamicControl>> HiddenDisplayControls { get; private set; }
        public DisplayControlWrapper DisplayGridVM { get; private set; }

        /// <summary>
        /// Keys chosen to be shown, in display order. Empty means no filter: every available
        /// control goes to the shown list and none to the hidden list. Keys with no matching
        /// available control may sit here and are skipped when the lists are built.
        /// </summary>
        protected readonly List<string> VisibleControlKeys = new List<string>();
        static readonly String VISIBLECONTROLS_KEY = "VisibleControls";
        static readonly String FILTER_KEY = "Filter";

        public DDC_FilteredList(DisplayControlWrapper displayGridVM)
        {
            DisplayGridVM = displayGridVM;
            Cal.CalIO.ObservableRangeCollection<KeyValuePair<string, Cal.CalIO.DynamicControl>> ui_FilteredDisplayControls = null;
            Cal.CalIO.ObservableRangeCollection<KeyValuePair<string, Cal.CalIO.DynamicControl>> ui_HiddenDisplayControls = null;
            ReadOnlyObservableCollection<KeyValuePair<string, Cal.CalIO.DynamicControl>> uiRO_FilteredDisplayControls = null;
            ReadOnlyObservableCollection<KeyValuePair<string, Cal.CalIO.DynamicControl>> uiRO_HiddenDisplayControls = null;
            // The collections and their read-only views are created inside this delegate and read
            // back from the locals right after the call, so the constructor relies on DoSendSync_
            // having run the delegate before it returns; otherwise the readonly fields would stay
            // null.
            CalUISync.Instance.DoSendSync_(delegate
            {
                ui_FilteredDisplayControls = new Cal.CalIO.ObservableRangeCollection<KeyValuePair<string, Cal.CalIO.DynamicControl>>();
                ui_HiddenDisplayControls = new Cal.CalIO.ObservableRangeCollection<KeyValuePair<string, Cal.CalIO.DynamicControl>>();
                uiRO_FilteredDisplayControls = new ReadOnlyObservableCollection<KeyValuePair<string, Cal.CalIO.DynamicControl>>(ui_FilteredDisplayControls);
                uiRO_HiddenDisplayControls = new ReadOnlyObservableCollection<KeyValuePair<string, Cal.CalIO.DynamicControl>>(ui_HiddenDisplayControls);
            });

            _FilteredDisplayControls = ui_FilteredDisplayControls;
            _HiddenDisplayControls = ui_HiddenDisplayControls;

            FilteredDisplayControls = uiRO_FilteredDisplayControls;
            HiddenDisplayControls = uiRO_HiddenDisplayControls;

            // Binds AvailableDisplayControls to the wrapper's DisplayControls property. The
            // wrapper raises a change for that name each time ReloadDDC_Controls swaps in a new
            // dictionary, and the property callback then rebuilds the lists.
            SetBinding(AvailableDisplayControlsProperty, new CalBinding.Binding("DisplayControls") { Source = displayGridVM });
        }
        /// <summary>
        /// Registered with UpdateAvailableList as its change callback, so each new bound dictionary
        /// leads to a rebuild.
        /// </summary>
        static readonly SimpleDependencyProperty AvailableDisplayControlsProperty = SimpleDependencyProperty.Register("AvailableDisplayControls", typeof(Dictionary<string, Cal.CalIO.DynamicControl>), typeof(DDC_FilteredList), new PropertyChangedCallback(UpdateAvailableList));
        protected Dictionary<string, Cal.CalIO.DynamicControl> AvailableDisplayControls
        {
            get
            {
                return (Dictionary<string, Cal.CalIO.DynamicControl>)GetValue(AvailableDisplayControlsProperty);
            }
            set
            {
                SetValue(AvailableDisplayControlsProperty, value);
            }
        }
        /// <summary>
        /// Skips other object types and a null dictionary, because the instance rebuild reads
        /// AvailableDisplayControls.Keys directly.
        /// </summary>
        static void UpdateAvailableList(SimpleDependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            DDC_FilteredList This = obj as DDC_FilteredList;
            if (This != null && This.AvailableDisplayControls != null)
            {
                This.UpdateAvailableList();
            }
        }
        /// <summary>
        /// Rebuilds both lists from AvailableDisplayControls and VisibleControlKeys. With A, B and
        /// C available and VisibleControlKeys [C, X], the shown list becomes [C] because X has no
        /// control, and the hidden list becomes [A, B]. The shown list follows VisibleControlKeys
        /// order; the hidden list follows the dictionary's enumeration order.
        /// </summary>
        void UpdateAvailableList()
        {
            if (VisibleControlKeys.Count == 0)
            {
                this.UpdateCollection(_FilteredDisplayControls, AvailableDisplayControls.Keys.ToList(), AvailableDisplayControls);
                this.UpdateCollection(_HiddenDisplayControls, new List<String>(), AvailableDisplayControls);
            }
            else
            {
                this.UpdateCollection(_FilteredDisplayControls, VisibleControlKeys, AvailableDisplayControls);
                // Starts from every available key and strikes out those already shown, which
                // leaves the hidden set.
                List<string> remainingKeys = AvailableDisplayControls.Keys.ToList();
                foreach (var item in VisibleControlKeys)
                {
                    if (AvailableDisplayControls.ContainsKey(item))
                    {
                        remainingKeys.Remove(item);
                    }
                }
                
                this.UpdateCollection(_HiddenDisplayControls, remainingKeys, AvailableDisplayControls);
            }
        }

        /// <summary>
        /// Replaces the contents of collection with the entries of controls whose keys appear in
        /// keysForList, in keysForList order. Old items are removed one at a time and new ones
        /// added one at a time, so listeners get individual remove and add notifications rather
        /// than a reset.
        /// </summary>
        void UpdateCollection(ObservableCollection<KeyValuePair<string, Cal.CalIO.DynamicControl>> collection, List<String> keysForList, Dictionary<string, Cal.CalIO.DynamicControl> controls)
        {
            // Items are copied out first because removing from an ObservableCollection while
            // enumerating it throws.
            List<KeyValuePair<string, Cal.CalIO.DynamicControl>> itemsToRemove = new List<KeyValuePair<string, Cal.CalIO.DynamicControl>>();
            foreach (var item in collection)
            {
                itemsToRemove.Add(item);
            }
            itemsToRemove.ForEach((pair) =>
            {
                collection.Remove(pair);
            });
            foreach (var item in itemsToRemove)
            {
                collection.Remove(item);
            }
            List<KeyValuePair<string, Cal.CalIO.DynamicControl>> itemsToAdd = new List<KeyValuePair<string, Cal.CalIO.DynamicControl>>() ;
            foreach (var item in keysForList)
            {
                // Keys with no entry in controls are skipped; First then fetches the dictionary
                // pair for the key.
                if (controls.ContainsKey(item) && !collection.Any(pair => pair.Key == item))
                {
                    itemsToAdd.Add(controls.First((pair) => pair.Key == item));
                }
            }
            itemsToAdd.ForEach((pair) =>
            {
                collection.Add(pair);
            });
        }

        /// <summary>
        /// Set by LoadSettings while a restore runs, so VisibleControlKeys_CollectionChanged shows
        /// no message for changes made during the restore.
        /// </summary>
        bool inResotre = false;
        /// <summary>
        /// Shows an informational message unless a restore is running, then rebuilds both lists.
        /// </summary>
        private void VisibleControlKeys_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (!inResotre)
            {
                UI_IUserInteraction.ShowUserMessage("DDC List Updated", "", MessageBoxIcon.Asterisk);
            }
            UpdateAvailableList();
        }

        /// <summary>
        /// Writes VisibleControlKeys as one property named by VISIBLECONTROLS_KEY, holding one
        /// FILTER_KEY child per key in list order. An empty list is saved as an empty nested list,
        /// which restores as show-all.
        /// </summary>
        public void SaveSettings(ChildWindowSaved windowData)
        {
            ChildWindowSavedProperty property = new ChildWindowSavedProperty();
            property.Name = VISIBLECONTROLS_KEY;
            List<ChildWindowSavedProperty> list = new List<ChildWindowSavedProperty>();
            foreach (var item in VisibleControlKeys)
            {
                ChildWindowSavedProperty childP = new ChildWindowSavedProperty();
                childP.Name = FILTER_KEY;
                childP.Value = item;

                list.Add(childP);
            }
            property.NestedProperties = list;
            windowData.Properties.Add(property);
        }
        /// <summary>
        /// Replaces VisibleControlKeys with the values of the saved nested properties in saved
        /// order; child names are not checked. With no data, or no matching property, the current
        /// keys stay as they are. The lists are rebuilt in every case.
        /// </summary>
        public void LoadSettings(ChildWindowSaved restoreData)
        {
            inResotre = true;
            if (restoreData != null)
            {
                ChildWindowSavedProperty foundProperty = restoreData.Properties.FindNode(VISIBLECONTROLS_KEY);
                if (foundProperty != null && foundProperty.NestedProperties != null)
                {
                    List<String> visibleControls = new List<string>();
                    foreach (var item in foundProperty.NestedProperties)
                    {
                        visibleControls.Add( item.Value );
                    }
                    // The new values are gathered fully before Clear, so the old keys are dropped
                    // only after the saved data has been read.
                    VisibleControlKeys.Clear();
                    VisibleControlKeys.AddRange(visibleControls);
                }
            }
            inResotre = false;
            this.UpdateAvailableList();
        }

        /// <summary>
        /// Adds the item's key to the shown keys if absent, rebuilds the lists, and returns true
        /// for every item.
        /// </summary>
        public bool DisplayControls_Filter(KeyValuePair<string, BaseInteractiveDisplayControl> itemToFilter)
        {
            if (!VisibleControlKeys.Contains(itemToFilter.Key))
            {
                VisibleControlKeys.Add(itemToFilter.Key);
            }
            UpdateAvailableList();
            return true;
        }
        /// <summary>
        /// Hides keyName and ignores a null or empty name. If nothing was filtered yet, the list is
        /// first seeded with every key from the wrapper, so hiding one key means showing the rest:
        /// with A, B and C available and an empty list, hiding B gives [A, C]. If the removal
        /// leaves the list empty, the empty list again means show everything.
        /// </summary>
        public void FilterSingle(string keyName)
        {
            if (!String.IsNullOrEmpty(keyName))
            {
                List<string> newList = VisibleControlKeys.ToList();
                if (newList.Count == 0)
                {
                    foreach (var item in DisplayGridVM.DisplayControls)
                    {
                        newList.Add(item.Key);
                    }
                }
                if (newList.Contains(keyName))
                {
                    newList.Remove(keyName);
                }
                VisibleControlKeys.Clear();
                VisibleControlKeys.AddRange(newList);

                UpdateAvailableList();
            }
        }
        public void RemoveSingleFilter(string keyName)
        {
            // Puts keyName back among the shown keys when it is not already there; null, empty or
            // whitespace names are ignored.
            if (!String.IsNullOrWhiteSpace(keyName) &&  VisibleControlKeys != null && !VisibleControlKeys.Contains(keyName))
            {
                VisibleControlKeys.Add(keyName);
                UpdateAvailableList();
            }
        }

        /// <summary>
        /// Leaves key as the only shown key, and every other available control moves to the hidden
        /// list. Null or empty keys are ignored.
        /// </summary>
        public void FilterAllBut(string key)
        {
            if (!String.IsNullOrEmpty(key))
            {
                VisibleControlKeys.Clear();
                VisibleControlKeys.Add(key);
                UpdateAvailableList();
            }
        }
    }
}
