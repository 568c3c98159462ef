/*
 * Shows a banner that slides in from above the host layout to display notifications, errors and
 * match results broadcast by NotificationCenter. Activate subscribes ShowMessage to
 * NotificationCenter.Listen, and ShowMessage moves each message onto the main thread before it is
 * routed by its level. The show methods fill in the visible panel and start one timed animation,
 * whose finished callback calls Done to hide the view and clear the flag. The static
 * isMessageShown flag is shared by every instance, so while one banner is up, any further message
 * is dropped.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using InstantClientLogic.Helpers;

namespace InstantApp.Views.Controls
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class NotificationView : ContentView
  {
    /// <summary>
    /// Static, so one visible banner in any NotificationView blocks the others until Done resets
    /// it.
    /// </summary>
    static bool isMessageShown = false;
    /// <summary>
    /// Proportional AbsoluteLayout bounds: a Y of -0.4 places the banner above the visible area,
    /// and the animations add up to 0.4 to reach Y 0.
    /// </summary>
    Rectangle startPos = new Rectangle(0, -0.4, 1, 0.2);
    /// <summary>
    /// The total animation time, which includes both the slide-in and the slide-out; each show
    /// method sets it before AnimateShow reads it.
    /// </summary>
    uint DisplayForMilliSecs = 2200;

    public NotificationView()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Passing true again adds a second handler, so each message would then be handled twice.
    /// </summary>
    public void Activate(bool active)
    {
      try
      {
        if (active)
          NotificationCenter.Listen += ShowMessage;
        else
          NotificationCenter.Listen -= ShowMessage;
      }
      catch { }
    }

    void ShowMessageOnThread(NotificationCenter.Info info)
    {
      AbsoluteLayout.SetLayoutFlags(this, AbsoluteLayoutFlags.All);
      AbsoluteLayout.SetLayoutBounds(this, new Rectangle(0, -0.4, 1, 0.27));

      switch (info.Level)
      {
        case NotificationCenter.Info.Type.Dialog:
          // Dialog messages are ignored and change nothing but the layout bounds set above.
          return;

        case NotificationCenter.Info.Type.Error:
          ShowError(info);
          break;

        case NotificationCenter.Info.Type.Result:
          ShowResult(info);
          break;

        case NotificationCenter.Info.Type.Close:
          Close(info);
          break;

        default:
          ShowNotification(info);
          break;

      }
    }

    /// <summary>
    /// Hides the banner at once but leaves any running "Show" animation to finish and call Done
    /// again.
    /// </summary>
    void Close(NotificationCenter.Info info)
    {
      if (!isMessageShown) return;
      Done();
    }

    void ShowError(NotificationCenter.Info info)
    {
      // Each show method checks the page first, so a message that arrives while the page is
      // covered is dropped rather than queued.
      if (!isPageOnTop()) return;
      if (isMessageShown) return;
      isMessageShown = true;

      IsVisible = true;
      Notification.IsVisible = true;
      Result.IsVisible = false;
      BackgroundColor = Color.DarkRed;
      DisplayForMilliSecs = 4000;
      lbTitle.Text = info.Title;
      lbSubTitle.Text = info.Message;
      

      AnimateShow();
    }

    void ShowNotification(NotificationCenter.Info info)
    {
      if (!isPageOnTop()) return;
      if (isMessageShown) return;
      isMessageShown = true;

      IsVisible = true;
      Notification.IsVisible = true;
      Result.IsVisible = false;
      DisplayForMilliSecs = 3000;
      BackgroundColor = (Color)new ColorTypeConverter().ConvertFromInvariantString("#3d85c6");
      lbTitle.Text = info.Title;
      lbSubTitle.Text = info.Message;

      AnimateShow();
    }

    void ShowResult(NotificationCenter.Info info)
    {
      if (!isPageOnTop()) return;
      if (isMessageShown) return;
      isMessageShown = true;

      IsVisible = true;
      Result.IsVisible = true;
      Notification.IsVisible = false;
      DisplayForMilliSecs = 3000;
      BackgroundColor = (Color)new ColorTypeConverter().ConvertFromInvariantString("#3d85c6");

      // PayLoad is expected to be an iLResult whose __Match supplies the team names.
      var result = info.PayLoad as InstantClientLogic.Model.iLResult;

      TeamHomeName.Text = result.__Match.TeamHomeName;
      ScoreHome.Text = result.ScoreHome.ToString();
      ScoreAway.Text = result.ScoreAway.ToString();
      TeamAwayName.Text = result.__Match.TeamAwayName;
      Comment.Text = result.Comment;

      PlayNotification();
      AnimateShow();
    }

    public void ShowMessage(NotificationCenter.Info info)
    {      
      // NotificationCenter may raise Listen from any thread, while view properties must be changed
      // on the main thread.
      Device.BeginInvokeOnMainThread(() => 
      {
        ShowMessageOnThread(info);
      });
    }

    void AnimateShow()
    {
      this.IsVisible = true;

      var slideAnimation = new Animation(
        input =>
        {
          AbsoluteLayout.SetLayoutBounds(this, new Rectangle(startPos.X, startPos.Y + input, startPos.Width, startPos.Height));
        },
        0.0, 0.4, Easing.CubicInOut);

      var foldAnimation = new Animation(
        input =>
        {
          AbsoluteLayout.SetLayoutBounds(this, new Rectangle(startPos.X, startPos.Y + input, startPos.Width, startPos.Height));
        },
        0.4, 0, Easing.CubicOut);

      // The slide-in and fold-back run as child animations: with 3000 ms, Y goes from -0.4 to 0
      // over 0–300 ms, holds until 2700 ms, then returns to -0.4 by 3000 ms.
      var animation = new Animation();
      animation.Add(0, 0.1, slideAnimation);
      animation.Add(0.9, 1, foldAnimation);

      // Tied to MainPage with a 16 ms frame rate; the finished callback hides the view and frees
      // the flag for the next message.
      animation.Commit(Application.Current.MainPage, "Show", 16, DisplayForMilliSecs, null, (d, b) => this.Done());
    }

    void Done()
    {
      isMessageShown = false;
      IsVisible = false;
    }

    void OnClose(object sender, EventArgs e)
    {
      // The close button sends its request through NotificationCenter, so it comes back as a Close
      // message on the main thread.
      NotificationCenter.ShowMessage("Close", "Close", NotificationCenter.Info.Type.Close);
    }

    void PlayNotification()
    {
    }

    /// <summary>
    /// Walks up the Parent chain from the control and returns the first enclosing Page, or null if
    /// there is none.
    /// </summary>
    Page getPage(VisualElement element)
    {

      if (element != null)
        for (Element e = element.Parent; e != null; e = e.Parent)
        {
          if (e is Page)
            return e as Page;
        }

      return null;
    }

    /// <summary>
    /// The check compares page types, not instances, so another page of the same type on top still
    /// counts as on top. A missing page or empty stack throws, and the catch turns that into false.
    /// </summary>
    bool isPageOnTop()
    {
      try
      {
        var items = Navigation.NavigationStack;
        var pageType = getPage(this).GetType();
        return items[items.Count - 1].GetType() == pageType;
      }
      catch { }
      return false;
    }
  }
}
