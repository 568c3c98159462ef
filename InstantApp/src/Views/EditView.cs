/*
 * Tracks whether the user has changed any input on an edit page, so that leaving the page can
 * reload the shared model before closing. InitDataChangeTracking walks a layout tree and
 * subscribes to the change events of entries, pickers, switches and EntryLableView controls. Every
 * handler sets IsDataModfied. Each write to that flag runs the SetVisibility hook and raises a
 * property change. OnBack reads the flag to decide between reloading through CallService and
 * popping straight away.
 */
using InstantApp.Views.Controls;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace InstantApp.Views
{
    public class EditView : iLBasePage
    {

        /// <summary>
        /// Backing field for IsDataModfied. Write through the property instead, so that
        /// SetVisibility and the change notification run.
        /// </summary>
        private bool _isdataModified;
        public bool isPlanning
        {
          get
            {
                // Read live from the shared handler on each access; nothing is cached.
                return InstantClientLogic.Model.Handler.Current.Event.IsStatusPlan;
            }
        }
        /// <summary>
        /// Only StackLayout and Grid roots have their children scanned; any other layout returns at
        /// once without clearing the flag. The handlers are anonymous lambdas, so they cannot be
        /// removed, and calling this twice on the same tree subscribes again.
        /// </summary>
        protected void InitDataChangeTracking(Layout root)
        {
            IList<View> list;
            if(root is StackLayout)
                list = ((StackLayout)root).Children;
            else if (root is Grid)
                list = ((Grid)root).Children;
            else
                return;

            foreach (View v in list)
            {
                if (v is Entry)
                {
                    ((Entry)(v)).TextChanged += (sender, e) =>
                    {
                        IsDataModfied = true;
                    };
                }
                else if (v is TimePicker)
                {
                    ((TimePicker)(v)).PropertyChanged += (object sender, System.ComponentModel.PropertyChangedEventArgs e) =>
                    {
                        // Pickers raise PropertyChanged for many properties, so propertyChanged
                        // decides which of them count as an edit.
                        propertyChanged(sender, e);
                    };
                }
                else if (v is EntryLableView)
                {
                    ((EntryLableView)(v)).OnTextChanged += (object sender, System.ComponentModel.PropertyChangedEventArgs e) =>
                    {
                        IsDataModfied = true;
                    };
                }
                else if (v is DatePicker)
                {
                    ((DatePicker)(v)).PropertyChanged += (object sender, System.ComponentModel.PropertyChangedEventArgs e) =>
                    {
                        propertyChanged(sender, e);
                    };
                }
                else if (v is Switch)
                {
                    ((Switch)(v)).Toggled += (object sender, ToggledEventArgs e) =>
                    {
                        IsDataModfied = true;
                    };
                }
                else if (v is ScrollView && (((ScrollView)v).Content is StackLayout || ((ScrollView)v).Content is Grid || ((ScrollView)v).Content is ScrollView))
                {
                        InitDataChangeTracking((Layout)((ScrollView)v).Content);
                }
                else if (v is StackLayout || v is Grid || v is ScrollView)
                {
                    InitDataChangeTracking((Layout)v);
                }
                
            }
            // Runs after the subscriptions, and again at the end of every recursive call, so
            // wiring the handlers never leaves the page marked as modified.
            IsDataModfied = false;
            SetVisibility();
        }

        internal void propertyChanged(object sender, EventArgs e)
        {
            // The flag is sticky: once true it stays true. Otherwise it turns true only when the
            // changed property is "IsFocused", so focusing or leaving a picker counts as a change.
            IsDataModfied = IsDataModfied || ((e is System.ComponentModel.PropertyChangedEventArgs) && ((System.ComponentModel.PropertyChangedEventArgs)e).PropertyName == "IsFocused");
        }

        public bool IsDataModfied
        {
            get { return _isdataModified; }
            set
            {
                // The hook and the notification run on every set, even when the value is
                // unchanged.
                _isdataModified = value;
                SetVisibility();
                OnPropertyChanged();
            }
        }


        public override async void OnBack(object sender, EventArgs e)
        {
            if (IsDataModfied)
            {
                // DoneEvent is the continuation of the ReLoad call, so the page is popped only
                // when CallService invokes it.
                CallService( InstantClientLogic.Model.Handler.Current.ReLoad, DoneEvent);
            }
            else
            {
                DoneEvent();
            }
        }

        private void DoneEvent()
        {
            // The pop is not awaited; the flag is cleared as soon as the pop starts.
            Navigation.PopAsync();
            IsDataModfied = false;
        }

        /// <summary>
        /// Empty hook for subclasses. It runs on each write of the flag and at the end of each
        /// InitDataChangeTracking pass.
        /// </summary>
        protected virtual void SetVisibility()
        {
        }

        /// <summary>
        /// Defaults to success; subclasses override it.
        /// </summary>
        public virtual async Task<bool> Save()
        {
            return true;
        }

        public virtual async Task<bool> Create()
        {
            return true;
        }

    }
}
