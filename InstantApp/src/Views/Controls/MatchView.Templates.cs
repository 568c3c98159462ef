using Xamarin.Forms;

namespace InstantApp.Views.Controls
{
    public partial class MatchView : ContentView
    {
        #region Named elements

        /// <summary>
        /// Always this MatchView. It is set in InitializeComponent and used as the binding source
        /// for view-level flags in rows.
        /// </summary>
        private MatchView theView;
        private ListView theList;
        private Label lblNoEntries;

        #endregion

        #region Template loaders

        private sealed partial class HeaderTemplateLoader
        {
            /// <summary>
            /// Each call builds a new DataTemplate and takes its content, so every header cell gets
            /// its own element tree.
            /// </summary>
            internal object LoadDataTemplate()
            {
                return root.CreateGroupHeaderTemplate().CreateContent();
            }
        }

        private sealed class ItemTemplateLoader
        {
            internal object[] parentValues;
            internal MatchView root;

            internal object LoadDataTemplate()
            {
                return root.CreateMatchTemplate().CreateContent();
            }
        }

        #endregion
    }
}
