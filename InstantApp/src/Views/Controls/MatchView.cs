/*
 * Shows the current event's matches in a grouped list, filtered by the view's mode and optionally
 * by one field, and opens an edit page when a match is tapped. FilterOnGroup rebuilds the shared
 * model of Day groups from Handler.Current.Event.Matches and binds it to theList. The constructor,
 * the refresh command and outside callers all go through it. IsResultMode is checked before
 * ListType when choosing the filter, so both must be set before FilterOnGroup runs for the list to
 * reflect them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using InstantClientLogic.Helpers;
using InstantClientLogic.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace InstantApp.Views.Controls
{
	public partial class MatchView : ContentView
	{
		/// <summary>
		/// Last filtered and sorted match list, replaced on every FilterOnGroup call and used to
		/// choose between the list and the empty label.
		/// </summary>
		private ObservableCollection<iLMatch> MatchesFiltered;
		private bool _isRefreshing;
		private bool _IsFilterOnField;
		/// <summary>
		/// Day groups bound to theList, each holding viewMatch wrappers; cleared and refilled by
		/// FilterOnGroup.
		/// </summary>
		protected ObservableCollection<Day> model = new ObservableCollection<Day>();

		
		public MatchView ()
		{
			InitializeComponent ();
			theList.BindingContext = this;
			
			// Here IsResultMode is still false and ListType null, so this first pass uses the
			// player filter.
			FilterOnGroup(); // Default to all groups
		}

		public List<iLMatch> Matches
		{
			get { return Handler.Current.Event.Matches; }
		}

		public bool IsResultMode { get; set; }
		public string ListType { get; set; }

		public bool ShowEdit
		{
			// Editing is offered on the admin list, or on any list once reporting is unlocked.
			get { return ListType=="Admin" || PINHandler.IsReportingUnlocked; }
		}

		public async void OnItemTapped(object sender,ItemTappedEventArgs e)
		{
			theList.SelectedItem = null;
			// Do Nothing if clicking Group header
			
			if (e.Item == null)
			{
				return;
			}

			// Tapped items are the viewMatch wrappers built in FilterOnGroup, so the cast holds
			// for any item tap.
			var current = ((viewMatch) e.Item).Match;

			if (ListType == "Admin")
			{
				await Navigation.PushAsync(new AdminEditMatch(current), true);
			}
			else
			{
				var page = new ResultEdit(current,PINHandler.IsReportingUnlocked);

				await Navigation.PushAsync(page, true);
			}
		}

		public bool IsRefreshing
		{
			get { return _isRefreshing; }
			set
			{
				_isRefreshing = value;
				OnPropertyChanged("IsRefreshing");
			}
		}

		public ICommand RefreshCommand
		{
			get
			{
				return new Command(async () =>
				{
					IsRefreshing = true;
					await Handler.Current.ReLoad();
					// Passing null drops any field filter, so a refresh always returns to the
					// tournament-wide list.
					FilterOnGroup(null);
					IsRefreshing = false;
				});
			}
		}

		public bool IsFilterOnField
		{
			get { return _IsFilterOnField; }
			set
			{
				_IsFilterOnField = value;
				OnPropertyChanged("IsFilterOnField");
			}
		}
		public void FilterOnGroup(iLField theFilterOnField = null)
		{
			IsFilterOnField = theFilterOnField != null;
			
			theList.ItemsSource = null; // Clear ListView first before re-populating Model
			

			model.Clear();

			// Result mode hides PLAN matches and sorts newest first. Admin shows every state, and
			// player hides DONE matches; both sort earliest first. A field filter selects by
			// _FieldId instead of the current tournament.
			if (IsResultMode)
			{
				// Results
				if (IsFilterOnField == false)
				{
					MatchesFiltered =
						new ObservableCollection<iLMatch>(
							Handler.Current.Event.Matches.FindAll(x => x._TournamentId ==
								Handler.Current.Tournament._id && x.State != "PLAN")
								.OrderByDescending(x => x.StartTime));
				}
				else
				{
					MatchesFiltered =
						new ObservableCollection<iLMatch>(
							Handler.Current.Event.Matches.FindAll(x => x._FieldId ==
								theFilterOnField._id && x.State != "PLAN")
								.OrderByDescending(x => x.StartTime));
				}
			}
			else if (ListType == "Admin")
			{
				// Admin Client
				
				if (IsFilterOnField == false)
				{
					MatchesFiltered =
						new ObservableCollection<iLMatch>(
							Handler.Current.Event.Matches.FindAll(x => x._TournamentId ==
								Handler.Current.Tournament._id)
								.OrderBy(x => x.StartTime));
				}
				else
				{
					MatchesFiltered =
						new ObservableCollection<iLMatch>(
							Handler.Current.Event.Matches.FindAll(x => x._FieldId ==
								theFilterOnField._id)
								.OrderBy(x => x.StartTime));
				}
			}
			else // Player
			{
				if (IsFilterOnField == false)
				{
					MatchesFiltered =
						new ObservableCollection<iLMatch>(
							Handler.Current.Event.Matches.FindAll(x => x._TournamentId ==
								Handler.Current.Tournament._id && x.State != "DONE")
								.OrderBy(x => x.StartTime));
				}
				else
				{
					MatchesFiltered =
						new ObservableCollection<iLMatch>(
							Handler.Current.Event.Matches.FindAll(x => x._FieldId ==
								theFilterOnField._id && x.State != "DONE")
								.OrderBy(x => x.StartTime));
				}
			}

			// Organise by Day
			DateTime? processDate = null;
			Day day = null;
			// The sort keeps each date's matches adjacent, so each date gets one Day. For example,
			// Mon 10:00, Mon 14:00 and Tue 09:00 give two groups.
			foreach (var match in MatchesFiltered)
			{
				if (processDate == null || processDate != match.StartTime.Date)
				{
					processDate = match.StartTime.Date;
					day = new Day() { Heading = match.StartTime.Year == new DateTime().Year ? "" : match.StartTime.Date.ToString("ddd dd-MMM-yyyy") };
					model.Add(day);
				}
				// Add ViewMatch for the match
				
				day.Add(new viewMatch() { Match = match });
			}

			theList.ItemsSource = model;
			if (MatchesFiltered.Count == 0)
			{
				theList.IsVisible = false;
				lblNoEntries.IsVisible = true;

			}
			else
			{
				theList.IsVisible = true;
				lblNoEntries.IsVisible = false;
			}

		}
		
		}
}
