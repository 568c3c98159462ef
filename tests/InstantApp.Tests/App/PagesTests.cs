/*
 * Builds every concrete page and content view in the app assembly after a live event is open, and
 * fails listing any type whose parameterless constructor throws.
 */
using System;
using System.Linq;
using InstantClientLogic.Model;
using Xamarin.Forms;
using Xunit;

namespace InstantApp.Tests
{
    public class PagesTests : AppTest
    {
        [Fact]
        public void EveryPageAndControlOfTheAppLoadsItsXaml()
        {
            Fixture.LiveEvent(Server);
            Open();
            Assert.True(Phone.WaitFor("Label lblHeading \"Summer Cup\""), Phone.Screen);

            // Only types with a public parameterless constructor are included, because
            // Activator.CreateInstance(t) needs one.
            var types = typeof(App).Assembly.GetTypes()
                .Where(t => !t.IsAbstract && (typeof(Page).IsAssignableFrom(t) || typeof(ContentView).IsAssignableFrom(t)) && t.GetConstructor(Type.EmptyTypes) != null)
                .ToList();
            var failed = types.Where(t =>
            {
                // Any exception from the constructor counts as a failure, so the test catches XAML
                // load errors along with any others.
                try { Activator.CreateInstance(t); return false; }
                catch (Exception) { return true; }
            }).Select(t => t.Name).ToList();

            // Guards against the filter silently matching few or no types, which would let the
            // test pass trivially.
            Assert.True(types.Count > 30);
            Assert.Empty(failed);
        }
    }
}
