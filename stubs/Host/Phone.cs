// The phone's stand-in (see Program): starts the app, turns typed lines into the user's taps,
// toggles, typing, pushes and lifecycle changes, and shows the screen as text.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Android.App;
using Android.Content;
using Android.OS;
using Firebase.Messaging;
using Xamarin.Forms;
using EsriMapView = Esri.ArcGISRuntime.Xamarin.Forms.MapView;

namespace SnowParking.Host
{
    public class Phone
    {
        private readonly Looper looper;
        private readonly Assembly appAssembly;

        public Phone(Looper looper, Assembly appAssembly)
        {
            this.looper = looper;
            this.appAssembly = appAssembly;
        }

        /// <summary>
        /// How long the app may go on after a line before the next one is read: until its main
        /// loop has been idle this long.
        /// </summary>
        public TimeSpan Settle { get; set; } = TimeSpan.FromMilliseconds(700);

        /// <summary>
        /// Starts the launcher activity and lets the app come up (the Android head waits two
        /// seconds before it listens to the app's messages).
        /// </summary>
        public void Launch()
        {
            var launcher = ActivityThread.FindLauncher(appAssembly);
            Android.App.Application.Context.StartActivity(new Intent(Android.App.Application.Context, launcher));
            var started = DateTime.UtcNow;
            looper.RunUntil(() => DateTime.UtcNow - started > TimeSpan.FromMilliseconds(2500), TimeSpan.FromSeconds(10));
            looper.RunUntilIdle(Settle, TimeSpan.FromSeconds(10));
        }

        /// <summary>
        /// Runs one typed line on the main thread; false for quit.
        /// </summary>
        public bool Run(string line)
        {
            var space = line.IndexOf(' ');
            var command = space < 0 ? line : line.Substring(0, space);
            var argument = space < 0 ? string.Empty : line.Substring(space + 1).Trim();

            switch (command)
            {
                case "":
                    return true;
                case "quit":
                    return false;
                case "screen":
                    Console.Write(Screen());
                    break;
                case "tap":
                    Report(Tap(argument), "nothing to tap", argument);
                    break;
                case "toggle":
                    Report(Toggle(argument), "no switch", argument);
                    break;
                case "type":
                    Report(Type(argument), "no search bar", argument);
                    break;
                case "push":
                    var parts = argument.Split(new[] { '|' }, 2);
                    ActivityThread.DeliverMessage(appAssembly, new RemoteMessage(parts[0], parts.Length > 1 ? parts[1] : string.Empty)).Wait();
                    break;
                case "sleep":
                    ActivityThread.Pause();
                    break;
                case "resume":
                    ActivityThread.Resume();
                    break;
                case "ok":
                case "cancel":
                    Report(Acr.UserDialogs.UserDialogs.Respond(command == "ok"), "no dialog open", command);
                    break;
                default:
                    Console.WriteLine($"[phone] unknown command: {command} (screen, tap X, toggle X, type TEXT, push TITLE|BODY, sleep, resume, ok, cancel, quit)");
                    break;
            }

            looper.RunUntilIdle(Settle, TimeSpan.FromSeconds(10));
            return true;
        }

        /// <summary>
        /// The visible screen as text, top to bottom, drawing order kept.
        /// </summary>
        public string Screen()
        {
            var text = new StringBuilder();
            foreach (var element in Visible())
            {
                switch (element)
                {
                    case Label label when Text(label).Length > 0:
                        text.AppendLine(Text(label));
                        break;
                    case Button button when (button.Text ?? "").Length > 0:
                        text.AppendLine($"[button] {button.Text}{(IsSelectedSegment(button) ? " (selected)" : "")}");
                        break;
                    case Button button when button.IsEnabled && Name(button) != null:
                        text.AppendLine($"[button {Name(button)}]");
                        break;
                    case Image image when image.Source is FileImageSource file:
                        text.AppendLine($"[image {System.IO.Path.GetFileNameWithoutExtension(file.File)}]");
                        break;
                    case Switch toggle:
                        text.AppendLine($"[switch {toggle.StyleId}: {(toggle.IsToggled ? "on" : "off")}]");
                        break;
                    case SearchBar search:
                        text.AppendLine($"[search: {search.Text ?? search.Placeholder}]");
                        break;
                    case ListView list:
                        foreach (var item in list.ItemsSource ?? new object[0]) text.AppendLine($"- {item}");
                        break;
                    case EsriMapView map:
                        text.AppendLine(Map(map));
                        break;
                }
            }
            return text.ToString();
        }

        private static void Report(bool done, string failure, string argument)
        {
            if (!done) Console.WriteLine($"[phone] {failure}: {argument}");
        }

        /// <summary>
        /// The topmost match: a button by name, text or image; the button laid over a label with
        /// that text; a list item; or the map, tapped at its centre.
        /// </summary>
        private bool Tap(string target)
        {
            var visible = Visible().ToList();
            var button = visible.OfType<Button>().LastOrDefault(b => b.IsEnabled && (Name(b) == target || b.Text == target))
                ?? visible.OfType<Label>().Where(l => Text(l) == target).Select(ButtonOver).LastOrDefault(b => b != null);
            if (button != null)
            {
                ((IButtonController)button).SendClicked();
                return true;
            }

            foreach (var list in visible.OfType<ListView>().Reverse())
            {
                var item = (list.ItemsSource ?? new object[0]).Cast<object>().FirstOrDefault(i => i.ToString() == target || i.ToString().StartsWith(target, StringComparison.Ordinal));
                if (item != null)
                {
                    // Setting SelectedItem raises ItemSelected but not ItemTapped, which a real
                    // tap raises as well; tapping an item that is already selected therefore
                    // raises nothing here.
                    list.SelectedItem = item;
                    return true;
                }
            }

            var map = visible.OfType<EsriMapView>().LastOrDefault(m => m.StyleId == target);
            map?.Tap();
            return map != null;
        }

        private bool Toggle(string name)
        {
            var toggle = Visible().OfType<Switch>().LastOrDefault(s => s.StyleId == name && s.IsEnabled);
            if (toggle != null) toggle.IsToggled = !toggle.IsToggled;
            return toggle != null;
        }

        private bool Type(string text)
        {
            var search = Visible().OfType<SearchBar>().LastOrDefault(s => s.IsEnabled);
            // The whole text is set at once, so TextChanged fires a single time rather than once
            // per typed character, and the search button is never pressed.
            if (search != null) search.Text = text;
            return search != null;
        }

        /// <summary>
        /// The enabled button that a grid draws over the cell holding the label, nearest first.
        /// </summary>
        private static Button ButtonOver(Label label)
        {
            Element child = label;
            for (var parent = label.Parent; parent != null; child = parent, parent = parent.Parent)
            {
                if (!(parent is Grid grid) || !(child is View cell)) continue;
                var index = grid.Children.IndexOf(cell);
                var over = grid.Children.Skip(index + 1).OfType<Button>().LastOrDefault(b => b.IsVisible && b.IsEnabled && Covers(b, cell));
                if (over != null) return over;
            }
            return null;
        }

        private static bool Covers(View over, View cell)
        {
            bool Overlaps(int start, int span, int otherStart, int otherSpan) => start < otherStart + otherSpan && otherStart < start + span;
            return Overlaps(Grid.GetRow(over), Grid.GetRowSpan(over), Grid.GetRow(cell), Grid.GetRowSpan(cell))
                && Overlaps(Grid.GetColumn(over), Grid.GetColumnSpan(over), Grid.GetColumn(cell), Grid.GetColumnSpan(cell));
        }

        /// <summary>
        /// A segment button is selected when its control's SelectedSegment is its position.
        /// </summary>
        private static bool IsSelectedSegment(Button button)
        {
            for (Element parent = button.Parent; parent != null; parent = parent.Parent)
            {
                var selected = parent.GetType().GetProperty("SelectedSegment");
                if (selected?.PropertyType != typeof(int)) continue;
                var segments = ((Layout<View>)button.Parent).Children.OfType<Button>().Where(b => !string.IsNullOrEmpty(b.Text)).ToList();
                return segments.IndexOf(button) == (int)selected.GetValue(parent);
            }
            return false;
        }

        private static string Name(Button button)
        {
            if (!string.IsNullOrEmpty(button.StyleId)) return button.StyleId;
            return button.ImageSource is FileImageSource file ? System.IO.Path.GetFileNameWithoutExtension(file.File) : null;
        }

        private static string Text(Label label)
        {
            var text = label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;
            return (text ?? string.Empty).Trim().Replace("\n", " / ");
        }

        private static string Map(EsriMapView map)
        {
            var layers = map.Map?.OperationalLayers.Select(l => l.Name) ?? Enumerable.Empty<string>();
            var pins = map.GraphicsOverlays.SelectMany(o => o.Graphics).Select(g => g.Geometry?.ToString());
            var centre = (map.GetCurrentViewpoint()?.TargetGeometry as Esri.ArcGISRuntime.Geometry.Envelope)?.GetCenter();
            var callout = map.IsCalloutVisible ? $"; callout: {map.Callout.Text}" : "";
            return $"[map {map.StyleId}] layers: {string.Join(", ", layers)}; pins: {string.Join(", ", pins)}; centre: {centre}{callout}";
        }

        /// <summary>
        /// The visible elements of the current page, parents before children.
        /// </summary>
        private static IEnumerable<Element> Visible()
        {
            var page = Xamarin.Forms.Application.Current?.MainPage;
            return page == null ? Enumerable.Empty<Element>() : Walk(page);
        }

        private static IEnumerable<Element> Walk(Element element)
        {
            if (element is VisualElement visual && (!visual.IsVisible || visual.Opacity == 0)) yield break;
            yield return element;
            if (element is ListView) yield break;
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
            {
                foreach (var descendant in Walk(child)) yield return descendant;
            }
        }
    }
}
