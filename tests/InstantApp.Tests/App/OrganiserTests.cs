/*
 * Walks through an organiser's jobs: creating an event, logging in with the mailed PIN, the
 * wrong-PIN lockout, the admin home summary, and editing or deleting the event. Assertions read
 * the screen dump using the ResX texts, the server's Outbox of mails, Handler.Current.Event, and
 * the static PINHandler and RecentHandler state. Every test first seeds an event through Fixture,
 * so Open has an event to show.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using InstantApp.Views;
using InstantApp.Views.Converter;
using InstantClientLogic.Helpers;
using InstantClientLogic.Model;
using InstantClientLogic.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

namespace InstantApp.Tests
{
    public class OrganiserTests : AppTest
    {
        /// <summary>
        /// Starts the phone on the seeded event's home with its menu open.
        /// </summary>
        private void OpenMenu()
        {
            Open();
            Phone.Tap("imgLeft");
        }

        [Fact]
        public void CreateEventMailsThePinAndAsksForLogin()
        {
            // The seeded event gives the menu a current event. The event created below replaces
            // it.
            Fixture.NewEvent(Server);
            OpenMenu();
            Phone.Tap("Create Event");
            Phone.Type("txtName", "Winter Cup");
            Phone.Type("entryEmail", "new@example.com");
            Phone.Pick("txtStartDate", "2031-01-10");
            // The time picker is found by the text it shows.
            Phone.Pick("09:00", "10:30");
            Phone.Pick("txtEndDate", "2031-01-12");
            Phone.Toggle("switchPublic");
            Phone.Tap("Create");

            Assert.True(Phone.WaitFor("== AdminLogin"), Phone.Screen);
            var e = Handler.Current.Event;
            Assert.Equal("new@example.com", Server.Outbox.Last().To);
            Assert.Equal(new DateTime(2031, 1, 10, 10, 30, 0), e.StartDate);
            // The start date takes the picked time 10:30. The stored end date holds 19:30.
            Assert.Equal(new DateTime(2031, 1, 12, 19, 30, 0), e.EndDate);
            Assert.True(e.IsPublic);
            Phone.Back();
            Assert.Contains("lblHeading \"Winter Cup\"", Phone.Screen);
        }

        [Fact]
        public void CreateEventWithoutNameOrEndingBeforeStartSendsNothing()
        {
            Fixture.NewEvent(Server);
            OpenMenu();
            Phone.Tap("Create Event");
            Phone.Type("entryEmail", "new@example.com");
            Phone.Pick("txtEndDate", "2020-01-01");
            Phone.Tap("Create");

            // The one mail is from seeding, so the create sent none.
            Assert.Single(Server.Outbox);
            Assert.IsType<AdminEditEvent>(Phone.Page);
            // The empty name entry turns PaleVioletRed, and an end date before the start turns the
            // end picker Pink.
            Assert.Equal(Color.PaleVioletRed, Phone.Find<Entry>("entryValueText").BackgroundColor);
            Assert.Equal(Color.Pink, Phone.Find<DatePicker>("txtEndDate").BackgroundColor);
        }

        [Fact]
        public void MailedPinUnlocksAdminAndReporting()
        {
            Login(Fixture.NewEvent(Server));

            Assert.IsType<AdminHome>(Phone.Page);
            Assert.Contains(ResX.Get("WelcomeTitle"), Phone.Screen);
            Assert.True(PINHandler.IsReportingUnlocked);
            // The event just opened heads the recent list, marked as Admin.
            Assert.Equal(RecentHandler.RecentType.Admin, ((RecentHandler.RecentEvent)RecentHandler.GetEvents()[0]).Type);
        }

        [Fact]
        public void SendPinMailsAgainAndTheThirdWrongPinCloses()
        {
            var pin = Fixture.NewEvent(Server);
            OpenMenu();
            Phone.Tap("Administrator Menu");
            Phone.Type("login", Fixture.Email);
            Phone.Type("txtPin", "1");
            Phone.Tap("btnOK");
            Assert.Contains(ResX.Get("IncorrectLoginMsg"), Phone.Screen);
            // Reset mails the PIN again, which makes two mails with the seed mail. The new mail
            // goes to the login address and holds the PIN.
            Phone.Tap("btnReset");
            Phone.Answer(ResX.Get("Ok"));
            Assert.True(2 == Server.Outbox.Count, Phone.Screen);
            Assert.Equal(Fixture.Email, Server.Outbox.Last().To);
            Assert.Contains("is " + pin, Server.Outbox.Last().Body);

            Phone.Tap("btnOK");
            // The PIN is still "1", so these make the second and third wrong tries. The third one
            // shows the warning and closes the login.
            Phone.Tap("btnOK");
            Assert.Contains(ResX.Get("InvalidDataWrn"), Phone.Screen);
            Phone.Answer(ResX.Get("Ok"));
            Assert.IsType<UserHome2>(Phone.Page);
            Assert.False(PINHandler.IsAdminUnlocked);
        }

        [Fact]
        public void AdminHomeCountsWarnsAndLogsOut()
        {
            var pin = Fixture.LiveEvent(Server);
            var h = Handler.Current;
            Task.Run(async () =>
            {
                // Adds a tournament with no teams and a team with no tournament, which give the
                // "one team plays no matches" and "one empty group" warnings checked below.
                await h.CreateTournment(new iLTournament { Name = "Empty", StartTime = h.Event.StartDate });
                await h.CreateTeam(new iLTeam { Name = "Yaks" });
            }).Wait();
            Login(pin);

            var screen = Phone.Screen;
            Assert.Contains("Summer Cup", screen);
            Assert.Contains("9" + ResX.Get("teamsUnit"), screen);
            Assert.Contains("3" + ResX.Get("tournamentUnit"), screen);
            Assert.Contains("2" + ResX.Get("fieldsUnit"), screen);
            Assert.Contains(ResX.Format("matchUnits", 9), screen);
            Assert.Contains(ResX.Format("teamPlaysNoMatches", 1), screen);
            Assert.Contains(ResX.Format("emptyGroups", 1), screen);

            Phone.Tap("back_w.png");
            Phone.Tap("Share");
            // Sharing hands the device text that begins with the event's name.
            Assert.StartsWith("Summer Cup", DeviceHost.Shared.Last());
            Phone.Tap("back_w.png");
            Phone.Tap("Logout");
            Assert.IsType<UserHome2>(Phone.Page);
            Phone.Tap("imgLeft");
            Phone.Tap("Administrator Menu");
            // After logout, the Administrator Menu asks for a login again.
            Assert.IsType<AdminLogin>(Phone.Page);
        }

        [Fact]
        public void EditEventSavesAndBackToPlanDeletesResults()
        {
            Login(Fixture.LiveEvent(Server));
            Phone.Tap("lbTitle");
            Phone.Type("txtName", "Autumn Cup");
            Phone.Pick("txtStartDate", "2031-03-01");
            Phone.Toggle("switchPublic");
            Phone.Type("entryRecurring", "7");
            Phone.Type("entryReportingPin", "4321");
            Phone.Tap("Plan");
            // Switching a live event to Plan warns at once. Saving warns again that results will
            // be deleted.
            Assert.Contains(ResX.Get("LiveToPlanWrn"), Phone.Screen);
            Phone.Tap("Save");
            Assert.Contains(ResX.Get("ResultsWillBeDeletedWrn"), Phone.Screen);
            Phone.Answer(ResX.Get("Ok"));

            Assert.True(Phone.WaitFor("lbTitle \"Autumn Cup\""), Phone.Screen);
            var e = Handler.Current.Event;
            Assert.Equal("PLAN", e.Status);
            Assert.Empty(e.Results);
            Assert.True(e.IsPublic);
            Assert.Equal(7, e.RecurringDays);
            Assert.Equal("4321", e.__ReportingPIN);
            // Every tournament starts on the new date at 09:00.
            Assert.All(e.Tournaments, t => Assert.Equal(new DateTime(2031, 3, 1, 9, 0, 0), t.StartTime));
        }

        [Fact]
        public void CancelDiscardsAndDeleteReturnsToListEvent()
        {
            Login(Fixture.NewEvent(Server));
            Phone.Tap("lbTitle");
            Phone.Type("txtName", "Other");
            Phone.Slide("theSlider", 2);
            Phone.Tap("Cancel");
            // Cancel drops the typed name and the slider change, so the title stays "Summer Cup"
            // and the status stays PLAN.
            Assert.True(Phone.WaitFor("lbTitle \"Summer Cup\""), Phone.Screen);
            Assert.Equal("PLAN", Handler.Current.Event.Status);

            Phone.Tap("lbTitle");
            Phone.Tap("Delete");
            Phone.Answer(ResX.Get("Ok"));
            Assert.True(Phone.WaitFor("== ListEvent"), Phone.Screen);
            Assert.Null(Handler.Current.Event);
            // After the delete, the server lists no events and the handler holds none.
            Assert.Empty(Task.Run(EventServices.GetShortEvents).Result);
        }

        [Fact]
        public void SaveWithoutAdminRightsShowsNotAllowed()
        {
            Login(Fixture.NewEvent(Server));
            // Waits for the welcome notification to hide so it cannot cover the screens.
            Gone(ResX.Get("WelcomeTitle"));
            // Stores a wrong admin PIN, so the server refuses the save while the phone still shows
            // the admin pages.
            PINHandler.StoreAdminPIN(iLEvent.Encrypt("0"));
            Phone.Tap("lbTitle");
            Phone.Type("txtName", "Other");
            Phone.Tap("Save");

            Assert.True(Phone.WaitFor(ResX.Get("NotAllowedWrn")), Phone.Screen);
            Assert.IsType<AdminEditEvent>(Phone.Page);
        }
    }
}
