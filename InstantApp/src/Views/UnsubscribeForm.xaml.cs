/*
 * Submits an unsubscribe request. After an online check, it passes the security entry, the picked
 * task index, the event text and the player text to StageManager.Current.Security.UpdateTasks.Save
 * and interprets the returned string. "OK" shows a confirmation, then loads the player by id; the
 * callback executes the update-task collection and checks the player in everywhere. Known error
 * codes are shown as alerts.
 */
using System;
using InstantClientLogic.Security;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;
using InstantClientLogic.Global;
using InstantClientLogic.Global.Exceptions;
using InstantClientLogic.Model;

namespace InstantApp.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class UnsubscribeForm : ContentPage
	{
		public UnsubscribeForm ()
		{
			InitializeComponent ();
            UserDialogs.Instance.Loading().Hide();
        }

        private void FormSubmit(object sender, EventArgs e)
        {

            try {
                if (!StageManager.Current.HasInternet)
                {
                    // Caught below, where the event field is pre-filled and a no-internet warning
                    // is shown.
                    throw new NoInternetException();
                }

                string passCheck = StageManager.Current.Security.UpdateTasks.Save(entrySecurity.Text,
                                                                           pickerTask.SelectedIndex,
                                                                           entryEvent.Text,
                                                                           entryPlayer.Text);

                // Result codes are compared as strings. Any code other than "OK" and the two known
                // PIN errors is reported as ErrorWrongGroup.
                if (passCheck == "OK") {
                    UserDialogs.Instance.Alert("Deine Abmeldung wird direkt bearbeitet und sobald wie möglich verbucht");
                    // The player is looked up by the typed id. The fail callback is null, so
                    // nothing here handles a failed lookup.
                    StageManager.Current.PlayerCollection.GetById(entryPlayer.Text, delegate(iDbElement obj, string exceptionCode) {
                        Player p = (Player)obj;
                        // Runs the update tasks before checking the player in, inside the lookup
                        // callback.
                        StageManager.Current.UpdateTasksCollection.Execute();
                        p.CheckinAll(null);
                    }, null);
                    return;
                }
                else if (passCheck == Text.ErrorWrongIdPin) UserDialogs.Instance.Alert(Text.ErrorWrongIdPin);
                else if (passCheck == Text.ErrorWrongPin) UserDialogs.Instance.Alert(Text.ErrorWrongPin);
                else
                {
                    UserDialogs.Instance.Alert(Text.ErrorWrongGroup);
                }

                return;
            
            }
            catch (NoInternetException exc)
            {
                // Offline, the event field is pre-filled with the current event's id, or null when
                // no event is selected.
                this.entryEvent.Text = Handler.Current.Event?._id;
                UserDialogs.Instance.Alert(Text.WarningNoInternet, exc.Message);
            }
            // Reached only after the NoInternetException handler, because every other path
            // returns. Other exceptions propagate to the caller.
            Core.OnException(new Exception("passwordChangeError"));
        }
    }
}
