/*
 * Holds one MahApps flyout per window edge, created once with the controller and placed in the
 * window's flyouts control. OpenFlyOut fills the flyout for the given edge with a header and
 * content, sizes it and opens it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using MahApps.Metro.Controls;

namespace SylaRa.WpfCore.Base
{
    internal class FlyOutController
    {
        readonly BaseWindow _window;
        /// <summary>
        /// Seeded with a null entry for each of the four edges; CreateFlyOuts replaces every entry
        /// with a real flyout.
        /// </summary>
        readonly Dictionary<Position, Flyout> _flyOuts = new Dictionary<Position, Flyout>
        {
            {Position.Left, null },
            {Position.Top, null },
            {Position.Right, null },
            {Position.Bottom, null },
        };

        public FlyOutController(BaseWindow window)
        {
            _window = window;
            CreateFlyOuts();
        }

        public void OpenFlyOut(string title, FrameworkElement content, Position position, int size = 400)
        {
            var flyout = _flyOuts[position];
            if (flyout == null)
                return;

            flyout.Header = title;
            flyout.Content = content;

            // Side flyouts take size as their width, top and bottom ones as their height; the
            // default is 400.
            if (position == Position.Left || position == Position.Right)
                flyout.Width = size;
            else
                flyout.Height = size;

            flyout.IsOpen = true;
        }

        private void CreateFlyOuts()
        {
            // A copy is enumerated because the loop writes new values into _flyOuts, and changing
            // a dictionary while enumerating it throws.
            var currentMapping = _flyOuts.ToDictionary(fo => fo.Key, fo => fo.Value);
            // The window shows the flyouts it holds in its Flyouts control.
            if (_window.Flyouts == null)
                _window.Flyouts = new FlyoutsControl();

            foreach (var flyout in currentMapping)
            {
                var fo = new Flyout
                {
                    Position = flyout.Key,
                    Opacity = .95
                };
                _flyOuts[flyout.Key] = fo;
                _window.Flyouts.Items.Add(fo);
            }
        }
    }
}
