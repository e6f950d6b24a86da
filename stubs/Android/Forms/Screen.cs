// Stand-in for the Forms Android platform's renderers and the device's screen: the shown page gets
// the screen size and Appearing/Disappearing on push, pop and modal changes, back is handed to it
// as Forms does on Android, and the screen is described and touched (tap, type, keyboard action)
// by the elements' x:Name, the way a person reads and uses it.
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using Xamarin.Forms;
using DeviceOrientation = Xamarin.Forms.Internals.DeviceOrientation;
using XApp = Xamarin.Forms.Application;
using XDevice = Xamarin.Forms.Device;

namespace StandIn
{
	public static partial class Forms
	{
		static XApp _App;
		static List<Page> _Shown = new List<Page>();
		static readonly HashSet<Page> _Hooked = new HashSet<Page>();

		static T Run<T>(Func<T> func)
		{
			MainThread.Start();
			var result = MainThread.Invoke(func);
			if (!MainThread.IsMainThread) MainThread.WaitIdle();
			return result;
		}

		public static void Load(XApp app) => Run(() =>
		{
			_App = app;
			app.ModalPushed += (s, e) => Update();
			app.ModalPopped += (s, e) => Update();
			app.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(XApp.MainPage)) Update(); };
			Update();
			app.SendStart();
			return 0;
		});

		public static void SetScreenSize(double widthDip, double heightDip) => Run(() =>
		{
			_Screen = new Size(widthDip, heightDip);
			if (_Init) XDevice.Info.CurrentOrientation = widthDip > heightDip ? DeviceOrientation.Landscape : DeviceOrientation.Portrait;
			Relayout();
			return 0;
		});

		// Forms on Android hands back to the top page (the top modal, else the main page); a
		// NavigationPage asks its current page, then pops; a modal page pops itself.
		public static bool Back() => Run(() => Chain().FirstOrDefault()?.SendBackButtonPressed() ?? false);

		public static void Sleep() => Run(() => { _App?.SendSleep(); return 0; });

		public static void Resume() => Run(() => { _App?.SendResume(); return 0; });

		public static Page CurrentPage => MainThread.Invoke(() => Chain().LastOrDefault());

		// The pages on the screen: the top modal (else the main page), then each container's current page.
		static List<Page> Chain()
		{
			var chain = new List<Page>();
			var modals = _App?.NavigationProxy.ModalStack;
			for (var page = modals?.Count > 0 ? modals[modals.Count - 1] : _App?.MainPage; page != null; page = (page as IPageContainer<Page>)?.CurrentPage)
				chain.Add(page);
			return chain;
		}

		// As the renderers do: the hidden page disappears, the shown one gets a renderer
		// (IsPlatformEnabled), appears, and is laid out at the screen size.
		static void Update()
		{
			var now = Chain();
			foreach (var page in Enumerable.Reverse(_Shown))
				if (!now.Contains(page)) page.SendDisappearing();
			var old = _Shown;
			_Shown = now;
			foreach (var page in now)
			{
				if (!_Hooked.Add(page)) continue;
				Enable(page);
				page.DescendantAdded += (s, e) => Enable(e.Element);
				if (page is NavigationPage nav)
				{
					nav.Pushed += Changed; nav.Popped += Changed; nav.PoppedToRoot += Changed;
					// The renderer's pop animation ends on a later turn of the main thread.
					((INavigationPageController)nav).PopRequested += (s, e) => { var done = new System.Threading.Tasks.TaskCompletionSource<bool>(); MainThread.Post(() => done.SetResult(true)); e.Task = done.Task; };
				}
			}
			foreach (var page in now)
				if (!old.Contains(page)) page.SendAppearing();
			Relayout();
		}

		static void Changed(object sender, NavigationEventArgs e) => Update();

		static void Enable(Element element)
		{
			if (element is VisualElement visual && !visual.IsPlatformEnabled)
			{
				visual.IsPlatformEnabled = true;
				if (visual is WebView web) Web(web);
			}
			foreach (var child in ((IElementController)element).LogicalChildren) Enable(child);
		}

		static void Relayout()
		{
			foreach (var page in _Shown) page.Layout(new Rectangle(0, 0, _Screen.Width, _Screen.Height));
		}

		// ---- the screen as a person reads it ----

		public static string Describe() => MainThread.Invoke(() =>
		{
			var chain = Chain();
			var page = chain.LastOrDefault();
			if (page == null) return "(no page)\n";
			var sb = new StringBuilder("# " + page.Title + "\n");
			var names = Names(page);
			foreach (var item in Toolbar(chain))
				sb.Append($"[toolbar] {Name(names, item) ?? "-"}  \"{item.Text}\"{(item.IsEnabled ? "" : " (disabled)")}\n");
			Walk(page, names, sb, false);
			return sb.ToString();
		});

		static void Walk(Element element, Dictionary<object, string> names, StringBuilder sb, bool inTap)
		{
			if (element is VisualElement visual && !Shown(visual)) return;
			var name = Name(names, element);
			if (!inTap && element is View tap && !(tap is Button) && !(tap is Switch) && Checked(tap) == null && Hit(tap, false) != null)
			{
				sb.Append($"[tap] {name ?? TapName(tap, names)}  \"{string.Join(" / ", Labels(tap))}\"\n");
				inTap = true;
			}
			switch (element)
			{
				case ListView list:
					sb.Append($"[list] {name}\n");
					var rows = Rows(list);
					for (int i = 0; i < rows.Count; i++)
						sb.Append($"  [row {i}] {(rows[i].Header ? "(group) " : "")}{string.Join(" | ", Parts(rows[i].Cell))}\n");
					return;
				case Entry entry:
					sb.Append($"[entry] {name} = \"{entry.Text}\"{(string.IsNullOrEmpty(entry.Text) ? $" ({entry.Placeholder})" : "")}{(entry.IsEnabled ? "" : " (disabled)")}\n");
					return;
				case WebView web:
					sb.Append($"[web] {name}: {Page(web.Source)}\n");
					return;
				case Switch toggle:
					sb.Append($"[switch] {name}: {(toggle.IsToggled ? "on" : "off")}\n");
					return;
				case Button button:
					sb.Append($"[tap] {name}  \"{button.Text}\"\n");
					return;
				case Xamarin.Forms.Maps.Map map:
					sb.Append($"[map] {name}: {map.MapType}{string.Concat(map.Pins.Select(p => $"; pin \"{p.Label}\" at {Where(p.Position)}"))}");
					sb.Append(map.VisibleRegion == null ? "\n" : $"; centre {Where(map.VisibleRegion.Center)}\n");
					return;
				case ActivityIndicator busy:
					if (busy.IsRunning) sb.Append($"[busy] {name}\n");
					return;
				case View check when Checked(check) is bool on:
					sb.Append($"[check] {name}: {(on ? "on" : "off")}\n");
					return;
				case Label label:
					var text = Text(label);
					if (!inTap && text.Length > 0) sb.Append(name == null ? $"[label] \"{text}\"\n" : $"[label] {name}: \"{text}\"\n");
					return;
			}
			foreach (var child in Children(element)) Walk(child, names, sb, inTap);
		}

		// x:Name of the page's elements: the fields that XamlG generates for them.
		static Dictionary<object, string> Names(Element root)
		{
			var names = new Dictionary<object, string>(ReferenceEqualityComparer.Instance);
			for (var type = root.GetType(); type != null && type.Assembly != typeof(Page).Assembly; type = type.BaseType)
				foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (field.IsDefined(typeof(GeneratedCodeAttribute)) && field.GetValue(root) is object value && !names.ContainsKey(value))
						names[value] = field.Name;
			return names;
		}

		static string Name(Dictionary<object, string> names, object element) => names.TryGetValue(element, out var name) ? name : null;

		// A tap target without a name of its own goes by its recognizer's, else by a named element inside it.
		static string TapName(View view, Dictionary<object, string> names) =>
			view.GestureRecognizers.Select(r => Name(names, r)).Concat(Descendants(view).Select(d => Name(names, d))).FirstOrDefault(n => n != null) ?? "-";

		static IEnumerable<ToolbarItem> Toolbar(List<Page> chain) =>
			chain.OfType<NavigationPage>().Any() ? chain.SelectMany(p => p.ToolbarItems).Where(t => t.Order != ToolbarItemOrder.Secondary) : Enumerable.Empty<ToolbarItem>();

		static string Text(Label label) => (label.Text ?? label.FormattedText?.ToString() ?? "").Replace("\n", " ");

		static string Where(Xamarin.Forms.Maps.Position p) => string.Format(CultureInfo.InvariantCulture, "({0:F6},{1:F6})", p.Latitude, p.Longitude);

		static bool? Checked(View view) => view.GetType().GetProperty("IsChecked")?.GetValue(view) as bool?;

		// Hidden, transparent, or laid out with no room (a row of height 0); not yet laid out counts as shown.
		static bool Shown(VisualElement v) => v.IsVisible && v.Opacity > 0 && (v.Bounds == new Rectangle(0, 0, -1, -1) || v.Width > 0 && v.Height > 0);

		static bool ShownThrough(Element e) => Ancestors(e).Prepend(e).OfType<VisualElement>().All(v => Shown(v) && v.IsEnabled);

		// Visual children; in a Grid, a later child that fills the same cell with a background covers the earlier ones.
		static IEnumerable<Element> Children(Element e)
		{
			var list = ((IElementController)e).LogicalChildren;
			return list.Where((c, i) => !(e is Grid) || !list.Skip(i + 1).OfType<View>().Any(o => Shown(o) && o.BackgroundColor.A > 0
				&& Grid.GetRow(o) == Grid.GetRow(c) && Grid.GetColumn(o) == Grid.GetColumn(c)));
		}

		static IEnumerable<Element> Descendants(Element e) => Children(e).Where(c => !(c is VisualElement v) || Shown(v)).SelectMany(c => Descendants(c).Prepend(c));

		static IEnumerable<Element> Ancestors(Element e)
		{
			for (var p = e.Parent; p != null && !(p is Page); p = p.Parent) yield return p;
		}

		static IEnumerable<string> Labels(Element e) => e is Label label ? new[] { Text(label) }.Where(t => t.Length > 0) : Descendants(e).OfType<Label>().Select(Text).Where(t => t.Length > 0);

		static IEnumerable<string> Parts(Cell cell)
		{
			if (cell is TextCell textCell) return new[] { textCell.Text, textCell.Detail }.Where(t => !string.IsNullOrEmpty(t));
			var view = (cell as ViewCell)?.View;
			if (view == null) return Enumerable.Empty<string>();
			return Descendants(view).Prepend(view).OfType<View>().Select(v => Checked(v) is bool on ? (on ? "[x]" : "[ ]") : v is Label l ? Text(l) : "")
				.Where(t => t.Length > 0);
		}

		// The list's rows as the Android adapter has them: each group's header row, then its items.
		static List<(Cell Cell, bool Header)> Rows(ListView list)
		{
			var items = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
			var rows = new List<(Cell, bool)>();
			if (!list.IsGroupingEnabled)
				for (int i = 0; i < items.Count; i++) rows.Add((items[i], false));
			else
				for (int g = 0; g < items.Count; g++)
				{
					var group = items.GetGroup(g);
					rows.Add((group.HeaderContent, true));
					for (int i = 0; i < group.Count; i++) rows.Add((group[i], false));
				}
			return rows;
		}

		// ---- touching the screen ----

		// What a touch on the view reaches: the view, else what lies in it, else what holds it.
		static Action Hit(View view, bool around = true)
		{
			foreach (var v in (around ? Descendants(view).Prepend(view).Concat(Ancestors(view)) : new[] { view }).OfType<View>())
			{
				if (v is Switch toggle) return () => toggle.IsToggled = !toggle.IsToggled;
				if (v is Button button) return ((IButtonController)button).SendClicked;
				var tap = v.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault(r => r.NumberOfTapsRequired == 1);
				if (tap != null) return () => tap.SendTapped(v);
			}
			return null;
		}

		public static string Command(string verb, string[] args) => Run(() =>
		{
			if (verb != "tap" && verb != "type" && verb != "done") return $"unknown command {verb}";
			if (args == null || args.Length == 0) return $"{verb} what?";
			var chain = Chain();
			var page = chain.LastOrDefault();
			var name = args[0];
			object target = page == null ? null : Names(page).FirstOrDefault(p => p.Value == name).Key ?? Toolbar(chain).FirstOrDefault(t => t.Text == name);
			if (target == null) return $"no element named {name}";
			if (target is ToolbarItem item)
			{
				if (verb != "tap") return $"{name} is a toolbar item";
				if (!Toolbar(chain).Contains(item)) return $"{name} is not shown";
				if (!item.IsEnabled) return $"{name} is disabled";
				((IMenuItemController)item).Activate();
				return null;
			}
			if (target is TapGestureRecognizer recognizer) target = recognizer.Parent;
			if (!(target is View view)) return $"{name} cannot be touched";
			if (!ShownThrough(view)) return $"{name} is not shown or disabled";
			switch (verb)
			{
				case "tap":
					if (view is ListView list) return TapRow(list, args);
					var hit = Hit(view);
					if (hit == null) return $"{name} cannot be tapped";
					hit();
					return null;
				case "type":
					if (!(view is InputView input) || input.IsReadOnly) return $"{name} is not a text field";
					var text = string.Join(" ", args.Skip(1));
					if (input.Keyboard == Keyboard.Numeric) // the number keyboard: digits, sign, decimal point
						text = new string(text.Where(c => char.IsDigit(c) || c == '-' || c == '.' || c.ToString() == CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator).ToArray());
					input.Text = text.Length > input.MaxLength ? text.Substring(0, input.MaxLength) : text;
					return null;
				default:
					if (!(view is Entry entry)) return $"{name} is not a text field";
					// The app's CustomEntryRenderer raises the element's own Completed (InvokeCompleted) on
					// every editor action; Forms' EntryRenderer sends Completed and ReturnCommand.
					var invoke = entry.GetType().GetMethod("InvokeCompleted", Type.EmptyTypes);
					if (invoke != null) invoke.Invoke(entry, null);
					else entry.SendCompleted();
					return null;
			}
		});

		// A row is touched as the Android ListView does: a gesture on the row's view takes it, else
		// the list gets the row click (selection, ItemTapped). "tap LIST ROW check" touches the row's check box.
		static string TapRow(ListView list, string[] args)
		{
			if (args.Length < 2 || !int.TryParse(args[1], out int n)) return $"tap {args[0]} ROW";
			var rows = Rows(list);
			if (n < 0 || n >= rows.Count) return $"{args[0]} has no row {n}";
			var cell = rows[n].Cell;
			if (!cell.IsEnabled) return $"row {n} is disabled";
			var root = (cell as ViewCell)?.View;
			if (args.Length > 2)
			{
				var part = root == null ? null : Descendants(root).Prepend(root).OfType<View>().FirstOrDefault(v => args[2] == "check" ? Checked(v) != null : v.AutomationId == args[2]);
				var hit = part == null ? null : Hit(part);
				if (hit == null) return $"row {n} has no {args[2]}";
				hit();
				return null;
			}
			var own = root == null ? null : Hit(root, false);
			if (own != null) own();
			else ((IListViewController)list).NotifyRowTapped(n, cell);
			return null;
		}
	}
}
