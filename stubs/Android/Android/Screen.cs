// Stand-in for the phone's screen and touch input: the visible windows (activity, popups,
// dialogs), a layout pass over them, the screen dump, and the input driver the example and tests
// use. Targets: "@id/name", "@id/name#N" (the N-th visible match, from 1) or "\"text\"".
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.Views;
using Android.Widget;

namespace Android.Runtime
{
    public static partial class Screen
    {
        /// <summary>
        /// Keeps the windows shown on the simulated screen in one locked list, bottom first, and
        /// drives them the way a user would. Layout measures each window against the device's
        /// screen size, Dump writes the visible tree as indented text, and Find looks up a target
        /// among visible views, topmost window first. Touch input first lets popups above the
        /// target's window close on an outside touch. It then picks the deepest visible child under
        /// the view's centre and feeds it motion events through Deliver, which lets ancestors
        /// intercept and keeps the view that took the Down. Hold and Drag share the static dragging
        /// state that StartDrag sets, and hovered remembers the last view that took a hover.
        /// </summary>
        private static readonly List<Window> windows = new List<Window>();
        private static DragEvent dragging;
        private static View hovered;

        /// <summary>The shown windows, bottom first.</summary>
        public static IReadOnlyList<Window> Windows { get { lock (windows) return windows.ToList(); } }

        internal static void Show(Window window)
        {
            lock (windows) { if (windows.Contains(window)) return; windows.Add(window); }
            Dirty = true;
            window.DecorView.Attach();
        }

        internal static void Close(Window window)
        {
            lock (windows) windows.Remove(window);
        }

        internal static Window WindowOf(View root) => Windows.FirstOrDefault(w => w.DecorView == root);

        internal static bool Dirty;
        internal static void LayoutIfDirty() { if (Dirty) Layout(); }

        /// <summary>Measures and places every window: activity windows fill the screen, popups wrap.</summary>
        public static void Layout()
        {
            Dirty = false;
            // Without a screen size from the device, the screen is taken as 1080 by 1920 pixels.
            int width = Device.ScreenWidth > 0 ? Device.ScreenWidth : 1080, height = Device.ScreenHeight > 0 ? Device.ScreenHeight : 1920;
            foreach (var window in Windows)
            {
                var p = window.Attributes;
                int Spec(int size, int screen) => size >= 0 ? View.MeasureSpec.MakeMeasureSpec(size, MeasureSpecMode.Exactly)
                    : View.MeasureSpec.MakeMeasureSpec(screen, size == ViewGroup.LayoutParams.MatchParent ? MeasureSpecMode.Exactly : MeasureSpecMode.AtMost);
                var root = window.DecorView;
                root.Measure(Spec(p.Width, width), Spec(p.Height, height));
                root.Layout(0, 0, root.MeasuredWidth, root.MeasuredHeight);
            }
        }

        internal static IEnumerable<View> Descendants(View view) => new[] { view }.Concat(view.Children.SelectMany(Descendants));

        private static IEnumerable<(View view, int depth)> Shown(View view, int depth)
        {
            if (view.Visibility != ViewStates.Visible) yield break;
            yield return (view, depth);
            foreach (var child in view.ShownChildren.ToList())
                foreach (var shown in Shown(child, depth + 1)) yield return shown;
        }

        /// <summary>Topmost window first, each in tree order.</summary>
        private static IEnumerable<View> Visible() => Windows.Reverse().SelectMany(w => Shown(w.DecorView, 0).Select(s => s.view));

        public static string Dump() => Phone.Run(() =>
        {
            Layout();
            var text = new StringBuilder();
            foreach (var window in Windows)
            {
                text.AppendLine($"window {window.Name ?? window.Context?.GetType().Name}");
                foreach (var (view, depth) in Shown(window.DecorView, 0).Skip(1)) text.AppendLine(new string(' ', 2 * depth) + Describe(view));
            }
            return text.ToString();
        });

        private static string Describe(View view)
        {
            var line = new StringBuilder(view.GetType().Name);
            var name = IdName(view);
            if (name != null) line.Append(" @id/").Append(name);
            if (view is TextView text)
            {
                if (!string.IsNullOrEmpty(text.Text)) line.Append(" \"").Append(text.Text).Append('"');
                else if (!string.IsNullOrEmpty(text.Hint)) line.Append(" hint \"").Append(text.Hint).Append('"');
            }
            else if (!string.IsNullOrEmpty(view.ContentDescription)) line.Append(" desc \"").Append(view.ContentDescription).Append('"');
            if (view is SearchView search) line.Append(" query \"").Append(search.Query).Append('"');
            if (view is CompoundButton compound) line.Append(compound.Checked ? " checked" : " unchecked");
            if (view is ProgressBar progress) line.Append($" progress {progress.Progress}/{progress.Max}");
            if (view is AdapterView adapter && adapter.SelectedItemPosition >= 0) line.Append($" selection {adapter.SelectedItemPosition}");
            if (view is EditText edit && edit.SelectionStart != edit.SelectionEnd) line.Append($" selection {edit.SelectionStart}-{edit.SelectionEnd}");
            if (!view.Enabled) line.Append(" disabled");
            return line.ToString();
        }

        private static string IdName(View view)
        {
            if (view.Id <= 0) return null;
            try { return view.Context.Resources.GetResourceEntryName(view.Id); } catch (Exception) { return null; }
        }

        public static View Find(string target) => Phone.Run(() => { Layout(); return FindShown(target); });

        private static View FindShown(string target)
        {
            View found;
            if (target.Length > 1 && target.StartsWith("\"") && target.EndsWith("\""))
            {
                var text = target.Substring(1, target.Length - 2);
                found = Visible().FirstOrDefault(v => v is TextView t && t.Text == text)
                    ?? Visible().FirstOrDefault(v => v is TextView t && (string.Equals(t.Text, text, StringComparison.OrdinalIgnoreCase) || t.Hint == text) || v.ContentDescription == text);
            }
            else if (target.StartsWith("@id/"))
            {
                var parts = target.Substring(4).Split('#');
                int n = parts.Length > 1 ? int.Parse(parts[1]) : 1;
                found = Visible().Where(v => IdName(v) == parts[0]).Skip(n - 1).FirstOrDefault();
            }
            else throw new ArgumentException($"a target is @id/name, @id/name#N or \"text\": {target}");
            return found ?? throw new InvalidOperationException($"no visible view {target}");
        }

        private static (float x, float y) Center(View view)
        {
            var at = new int[2];
            view.GetLocationOnScreen(at);
            return (at[0] + view.Width / 2f, at[1] + view.Height / 2f);
        }

        private static void Act(string target, Action<View> action) => Phone.Run(() => { Layout(); action(FindShown(target)); });

        /// <summary>Popups and dialogs above the touched view's window close first; a modal one takes the touch.</summary>
        private static bool TakenOutside(View view)
        {
            var window = WindowOf(view.Root as View);
            bool taken = false;
            foreach (var above in Windows.SkipWhile(w => w != window).Skip(1).Reverse().Where(w => w.Outside != null)) taken |= above.Outside();
            return taken;
        }

        private static void Touch(string target, Action<View> action) => Act(target, view => { if (!TakenOutside(view)) action(Under(view)); });

        /// <summary>The touch at a view's centre goes to the topmost visible view under that point (as
        /// Android dispatches it), e.g. the page of a pager, then up the tree.</summary>
        private static View Under(View view)
        {
            var (x, y) = Center(view);
            for (View next = view; next != null; )
            {
                view = next;
                next = view.ShownChildren.Where(c => c.Visibility == ViewStates.Visible).Reverse().FirstOrDefault(c =>
                {
                    var at = new int[2];
                    c.GetLocationOnScreen(at);
                    return x >= at[0] && x < at[0] + c.Width && y >= at[1] && y < at[1] + c.Height;
                });
            }
            return view;
        }

        public static void Tap(string target) => Touch(target, view =>
        {
            var (x, y) = Center(view);
            Gesture(view, (MotionEventActions.Down, x, y), (MotionEventActions.Up, x, y));
        });

        /// <summary>The mouse pointer moves onto the view: the view that took the last HoverEnter gets HoverExit when the
        /// pointer is no longer over it, then HoverEnter goes to the view under it, then up the tree until one takes it.</summary>
        public static void Hover(string target) => Act(target, view =>
        {
            var (x, y) = Center(view);
            var under = Under(view);
            bool left = hovered != null;
            for (var v = under; v != null && left; v = v.Parent as View) left = v != hovered;
            if (left) hovered.DispatchHoverEvent(At(hovered, new MotionEvent(MotionEventActions.HoverExit, x, y)));
            for (hovered = under; hovered != null && !hovered.DispatchHoverEvent(At(hovered, new MotionEvent(MotionEventActions.HoverEnter, x, y))); hovered = hovered.Parent as View) { }
        });

        /// <summary>Down, held for the long-press timeout (real and virtual time pass: the touched view's own
        /// long click or the app's delayed callbacks fire, as on Android), then Up.</summary>
        public static void LongPress(string target) => Hold(target, (view, captured, x, y) => Deliver(view, captured, new MotionEvent(MotionEventActions.Up, x, y)));

        private static void Hold(string target, Action<View, View, float, float> then)
        {
            View view = null, captured = null;
            float x = 0, y = 0;
            Phone.Run(() =>
            {
                Layout();
                view = FindShown(target);
                if (TakenOutside(view)) return;
                view = Under(view);
                (x, y) = Center(view);
                dragging = null;
                captured = Deliver(view, null, new MotionEvent(MotionEventActions.Down, x, y));
            });
            if (captured == null) return;
            System.Threading.Thread.Sleep(View.LongPressTimeout);
            Phone.Wait(View.LongPressTimeout);
            Phone.Run(() => then(view, captured, x, y));
        }

        public static void Type(string target, string text) => Act(target, view =>
        {
            if (text.Length > 1 && text.StartsWith("\"") && text.EndsWith("\"")) text = text.Substring(1, text.Length - 2);
            view.RequestFocus();
            if (view is SearchView search) search.SetQuery(text, false);
            else if (view is TextView edit) edit.Text = text;
            else throw new InvalidOperationException($"{target} takes no text");
        });

        public static void Enter(string target) => Act(target, view =>
        {
            if (view is SearchView search) search.SetQuery(search.Query, true);
            else if (view is TextView edit) edit.OnEditorAction(edit.ImeOptions == 0 ? Android.Views.InputMethods.ImeAction.Done : edit.ImeOptions);
            else throw new InvalidOperationException($"{target} is no text field");
        });

        public static void Check(string target, bool on) => Act(target, view =>
        {
            if (view is not CompoundButton button) throw new InvalidOperationException($"{target} cannot be checked");
            if (button.Checked != on) button.PerformClick();
        });

        public static void Seek(string target, int value) => Act(target, view =>
            (view as SeekBar ?? throw new InvalidOperationException($"{target} is no seek bar")).Seek(value));

        public static void Select(string target, int position) => Act(target, view =>
        {
            if (view is Spinner spinner) spinner.SetSelection(position);
            else if (view is AdapterView list && list.GetChildAt(position) is View row) list.PerformItemClick(row, position, position);
            else throw new InvalidOperationException($"{target} has no item {position}");
        });

        /// <summary>A long press on the first; if that starts drag and drop, the drop lands on the second (a target, or a
        /// point "X,Y" of the screen), else the touch moves there in steps of at most 20 px, as a finger does.</summary>
        public static void Drag(string from, string to)
        {
            var point = System.Text.RegularExpressions.Regex.Match(to, @"^(\d+),(\d+)$");
            View target = point.Success ? null : Find(to);
            Hold(from, (source, captured, sx, sy) =>
            {
                Layout();
                var (x, y) = target == null ? (float.Parse(point.Groups[1].Value), float.Parse(point.Groups[2].Value)) : Center(target);
                if (dragging == null)
                {
                    // The finger is where the pressed view is now (the long press let the app lay it out).
                    (sx, sy) = Center(source);
                    int steps = Math.Max(2, (int)Math.Ceiling(Math.Max(Math.Abs(x - sx), Math.Abs(y - sy)) / 20));
                    for (int i = 1; i <= steps && captured != null; i++) captured = Deliver(source, captured, new MotionEvent(MotionEventActions.Move, sx + (x - sx) * i / steps, sy + (y - sy) * i / steps));
                    if (captured != null) Deliver(source, captured, new MotionEvent(MotionEventActions.Up, x, y));
                    return;
                }
                Deliver(source, captured, new MotionEvent(MotionEventActions.Cancel, sx, sy));
                var state = dragging.LocalState;
                var listening = Visible().Where(v => v.DispatchDragEvent(new DragEvent(DragAction.Started, 0, 0, state))).ToList();
                for (var v = target ?? throw new InvalidOperationException("drag and drop lands on a view, not a point"); v != null; v = v.Parent as View)
                {
                    if (!listening.Contains(v)) continue;
                    var (lx, ly) = Local(v, x, y);
                    v.DispatchDragEvent(new DragEvent(DragAction.Entered, lx, ly, state));
                    v.DispatchDragEvent(new DragEvent(DragAction.Location, lx, ly, state));
                    if (v.DispatchDragEvent(new DragEvent(DragAction.Drop, lx, ly, state))) break;
                }
                foreach (var v in listening) v.DispatchDragEvent(new DragEvent(DragAction.Ended, 0, 0, state));
                dragging = null;
            });
        }

        internal static void StartDrag(View source, Java.Lang.Object localState)
        {
            dragging = new DragEvent(DragAction.Started, 0, 0, localState);
        }

        public static void Swipe(string target, string direction) => Touch(target, view =>
        {
            var (x, y) = Center(view);
            int distance = 400;
            var (dx, dy) = direction switch { "left" => (-distance, 0), "right" => (distance, 0), "up" => (0, -distance), "down" => (0, distance), _ => throw new ArgumentException($"swipe left, right, up or down: {direction}") };
            Gesture(view, (MotionEventActions.Down, x, y), (MotionEventActions.Move, x + dx / 4, y + dy / 4), (MotionEventActions.Move, x + dx / 2, y + dy / 2),
                (MotionEventActions.Move, x + dx, y + dy), (MotionEventActions.Up, x + dx, y + dy));
        });

        private static void Gesture(View target, params (MotionEventActions action, float x, float y)[] events)
        {
            View captured = null;
            foreach (var (action, x, y) in events)
            {
                captured = Deliver(target, captured, new MotionEvent(action, x, y));
                if (captured == null) return;
            }
        }

        /// <summary>Parents may intercept on the way down; a Down goes to the target, then up the tree until a view takes it.</summary>
        private static View Deliver(View target, View captured, MotionEvent e)
        {
            var path = new List<View>();
            for (var v = captured ?? target; v != null; v = v.Parent as View) path.Insert(0, v);
            foreach (var group in path.Take(path.Count - 1).OfType<ViewGroup>())
                if (group.OnInterceptTouchEvent(At(group, e)))
                {
                    if (captured != null && captured != group) captured.DispatchTouchEvent(At(captured, new MotionEvent(MotionEventActions.Cancel, e.RawX, e.RawY)));
                    group.DispatchTouchEvent(At(group, e.Action == MotionEventActions.Move && captured != group ? new MotionEvent(MotionEventActions.Move, e.RawX, e.RawY) : e));
                    return group;
                }
            if (captured != null) { captured.DispatchTouchEvent(At(captured, e)); return captured; }
            for (var v = target; v != null; v = v.Parent as View)
                if (v.DispatchTouchEvent(At(v, e))) return v;
            return null;
        }

        private static MotionEvent At(View view, MotionEvent e)
        {
            var (x, y) = Local(view, e.RawX, e.RawY);
            return new MotionEvent(e.Action, e.RawX, e.RawY) { X = x, Y = y };
        }

        private static (float, float) Local(View view, float x, float y)
        {
            var at = new int[2];
            view.GetLocationOnScreen(at);
            return (x - at[0], y - at[1]);
        }
    }
}
