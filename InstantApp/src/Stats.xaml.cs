/*
 * Fills a statistics page from the current event in Handler.Current each time the page appears. It
 * shows counts of fields, tournaments, non-placeholder teams, matches and played matches, goal
 * totals, an average schedule drift, and usage counters from GetStat. Proportional bars are built
 * from star-width grid columns, and a 14-slot stacked bar chart is drawn into an absolute layout.
 * Any exception along the way is shown in an alert.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using InstantClientLogic.Helpers;
using InstantClientLogic.Model;
using InstantApp.Views.Controls;

namespace InstantApp
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class Stats : iLBasePage
	{
		bool _isAdmin = false;

		/// <summary>
		/// The parameterless constructor chains to the admin constructor with true.
		/// </summary>
		public Stats () : this (true)
		{
		}
		double scale = 1;
		public Stats (bool isAdmin) {
			_isAdmin = isAdmin;
			
			InitializeComponent ();
		}
		public override async void OnBack(object sender, EventArgs e)
		{
			await Navigation.PopAsync();
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			try{
				xFields.Number = Handler.Current.Event.Fields.Count().ToString();
				xTours.Number = Handler.Current.Event.Tournaments.Count().ToString();
				xTeams.Number = Handler.Current.Event.Teams.FindAll(x => x._IsPlaceholderTeam == false).Count().ToString();
				int nMatches = Handler.Current.Event.Matches.Count();
				xMatches.Number = nMatches.ToString();
				int nMatchesPlayed = Handler.Current.Event.Matches.FindAll(x => x.State == "DONE").Count();
				xPlayed.Number = nMatchesPlayed.ToString();

				// The two star columns split the width in the ratio played to unplayed, so 3
				// played of 10 gives 3* and 7*.
				GridPlayed.ColumnDefinitions = new ColumnDefinitionCollection()
				{
					new ColumnDefinition(){Width=new GridLength(nMatchesPlayed, GridUnitType.Star)},
					new ColumnDefinition(){Width=new GridLength(nMatches-nMatchesPlayed, GridUnitType.Star)}
				};
				GridPlayed.ForceLayout();

				// Home and away scores are summed over every match in the list.
				int nGoals = Handler.Current.Event.Matches.Sum(i => i.ScoreAway + i.ScoreHome);
				xGoals.Number = nGoals.ToString();
				if (nMatchesPlayed > 0) {
					xGoalsAvg.Number = ((double)nGoals / nMatchesPlayed).ToString("0.0");
				} else {
					xGoalsAvg.Number = "0";
				}

				TimeSpan delayed = new TimeSpan();

				int mEnd = 0;
				// Played matches are walked newest first. For each, its earliest DONE result adds
				// the report time minus the scheduled end (start plus the tournament's match
				// length). Matches without a result add nothing, and the loop stops after three
				// that had one.
				foreach (iLMatch match in Handler.Current.Event.Matches.FindAll(x => x.State == "DONE").OrderByDescending(x => x.StartTime)) {
					var res = Handler.Current.Event.Results.FindAll(r => r._MatchId == match._id && r.Status == "DONE").OrderBy(r => r.ReportedAt);
					if (res.Count() > 0 && res.First() != null) {
						delayed += res.First().ReportedAt - match.StartTime.AddMinutes(Handler.Current.Event.GetTournamentWithId(match._TournamentId).Match_LengthMinutes);
						mEnd++;
					}
					if (mEnd == 3) {
						break;
					}
				}

				// The unit is chosen from the total drift, not the average: beyond ±2 days shows
				// days, beyond ±2 hours shows hours, and anything else shows minutes. For example,
				// 90 minutes over 3 matches shows 30 minutes. When no result was found, xDelay is
				// left as it was.
				if (mEnd > 0) {
					if (delayed > TimeSpan.FromDays(2) || delayed < TimeSpan.FromDays(-2)) {
						xDelay.Number = (delayed.TotalDays / mEnd).ToString("0");
						xDelay.Text = ReX.Get("statDrift") + " (" + ReX.Get("statDays") + ")";
					}else if (delayed > TimeSpan.FromHours(2) || delayed < TimeSpan.FromHours(-2)){
						xDelay.Number = (delayed.TotalHours / mEnd).ToString("0");
						xDelay.Text = ReX.Get("statDrift") + " (" + ReX.Get("statHours") + ")";
					}else{
						xDelay.Number = (delayed.TotalMinutes / mEnd).ToString("0");
						xDelay.Text = ReX.Get("statDrift") + " (" + ReX.Get("statMinutes") + ")";
					}
				}

				iLStat stat = Handler.Current.GetStat(Handler.Current.Event._id, Handler.Current.Event.ServiceURL);
				xAdmin.Number = stat.Admin.ToString();
				xResults.Number = stat.Result.ToString();
				xApp.Number = stat.App.ToString();
				xWeb.Number = stat.Web.ToString();

				GridAdmin.ColumnDefinitions = new ColumnDefinitionCollection(){
					new ColumnDefinition(){Width=new GridLength(stat.Admin, GridUnitType.Star)},
					new ColumnDefinition(){Width=new GridLength(stat.Result, GridUnitType.Star)}
				};
				GridAdmin.ForceLayout();
				// The tallest stacked slot (app plus web) is raised by 10%, leaving headroom above
				// the highest bar.
				double max = 0;
				for (int i = 0; i < 14; i++) {
					max = (stat.WebH[i] + stat.AppH[i]) > max ? (stat.WebH[i] + stat.AppH[i]) : max;
				}
				max *= 1.1;
				Graph.Children.Clear();
				for (int i = 0; i < 14; i++) {
					int H1 = stat.AppH[i];
					int H2 = stat.WebH[i];
					BoxView bw = new BoxView();
					bw.BackgroundColor = Color.FromRgba(61, 133, 198, 80);
					AbsoluteLayout.SetLayoutFlags(bw, AbsoluteLayoutFlags.All);
					// In proportional bounds, x = 1 - (i+0.5)/14 puts slot 0 near the right edge
					// and moves later slots left. Each bar is 1/28 wide and bottom-anchored by y =
					// 1.
					double x1 = 1 - ((double)i + 0.5) * 2 / 28;
					double y1 = 1;
					double w1 = (double)1 / 28;
					double h1 = (double)H1 / max;
					AbsoluteLayout.SetLayoutBounds(bw, new Rectangle(x1, y1, w1, h1));
					Graph.Children.Add(bw);

					BoxView bb = new BoxView();
					bb.BackgroundColor = Color.FromRgba(48, 76, 28, 160);
					AbsoluteLayout.SetLayoutFlags(bb, AbsoluteLayoutFlags.All);
					x1 += 0;
					y1 = (double)H2 / max;
					// A proportional Y is a fraction of the leftover space (1 - height). With app
					// 0.3 and web 0.2, y = 0.5/0.8 = 0.625, so the web bar spans 0.5 to 0.7 and
					// sits directly on the app bar.
					double h = (1 - y1 - h1) / (1 - y1) + 0;
					AbsoluteLayout.SetLayoutBounds(bb, new Rectangle(x1, h, w1, y1));
					Graph.Children.Add(bb);
				}
			} catch (Exception ex) {
				// The exception's message is shown with localized title and button text.
				DisplayAlert(ReX.Get("ErrorTitle"), ex.Message, ReX.Get("Ok"));
			}
		}
	}
}
