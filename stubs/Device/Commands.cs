// The device host's commands: what its user does with the phone.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Android.App;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TalveTro.Device
{
    public sealed partial class DeviceHost
    {
        public const string Help = "commands: tap <text> | type <field> <text> | toggle <switch> | tab <name> | back | answer <button> | "
            + "pull | signin <email> <password> | open <link> | home | launch | offline | online | screen | quit";

        private void Execute(string command)
        {
            var space = command.IndexOf(' ');
            var verb = (space < 0 ? command : command.Substring(0, space)).ToLowerInvariant();
            var rest = space < 0 ? "" : command.Substring(space + 1).Trim();
            switch (verb)
            {
                case "":
                case "screen":
                    return;
                case "tap":
                    Act(Find(Targets(t => t.Kind == TargetKind.Tap || t.Kind == TargetKind.Tab), rest, "tappable element"));
                    return;
                case "tab":
                    Act(Find(Targets(t => t.Kind == TargetKind.Tab), rest, "tab"));
                    return;
                case "pull":
                    var pulls = Targets(t => t.Kind == TargetKind.Pull);
                    Act(rest.Length > 0 ? Find(pulls, rest, "view to pull down") : pulls.FirstOrDefault(t => t.Enabled) ?? throw Fail("nothing here refreshes on a pull"));
                    return;
                case "answer":
                    var open = Targets(t => t.Kind == TargetKind.Tap && t.Layer > 0);
                    Act(Find(open.Count > 0 ? open : throw Fail("no dialog is open"), rest, "dialog button"));
                    return;
                case "type":
                    Type(rest);
                    return;
                case "toggle":
                    var toggle = (Switch)Find(Targets(t => t.Kind == TargetKind.Switch), rest, "switch").Element;
                    DeviceOs.Post(() => ((IElementController)toggle).SetValueFromRenderer(Switch.IsToggledProperty, !toggle.IsToggled));
                    return;
                case "back":
                    DeviceOs.Back();
                    return;
                case "home":
                    DeviceOs.Home();
                    return;
                case "launch":
                    DeviceOs.Launch();
                    return;
                case "open":
                    if (!DeviceOs.OpenUri(rest))
                        throw Fail("no activity of the app opens '" + rest + "'");
                    return;
                case "signin":
                    SignIn(rest);
                    return;
                case "offline":
                case "online":
                    Phone.Network = verb == "online" ? NetworkAccess.Internet : NetworkAccess.None;
                    return;
                default:
                    throw new InvalidOperationException("unknown command '" + verb + "'; " + Help);
            }
        }

        private List<Target> Targets(Func<Target, bool> which)
        {
            var reader = new ScreenReader();
            reader.Read(_intentMark, _browserPage, _notes);
            return reader.Targets.Where(which).OrderByDescending(t => t.Layer).ThenBy(t => t.Weak).ToList();
        }

        /// <summary>The topmost target named exactly so (case and spacing aside), else the first whose name contains the text; enabled ones first.</summary>
        private Target Find(List<Target> targets, string text, string what)
        {
            var query = (ScreenReader.Clean(text) ?? throw Fail("which " + what + "?")).ToLowerInvariant();
            foreach (var exact in new[] { true, false })
            {
                var matches = targets.Where(t => t.Keys.Any(k => exact ? k.ToLowerInvariant() == query : k.ToLowerInvariant().Contains(query))).ToList();
                if (matches.Count > 0)
                    return matches.FirstOrDefault(t => t.Enabled) ?? throw Fail("'" + matches[0].Text + "' is disabled");
            }

            throw Fail("no " + what + " matches '" + text + "'");
        }

        private void Act(Target target) => DeviceOs.Post(() =>
        {
            if (!target.Act())
                _notes.Add("! nothing answered the tap on '" + target.Text + "'");
        });

        /// <summary>type &lt;field&gt; &lt;text&gt;: the field is quoted, or the longest run of leading words that names one.</summary>
        private void Type(string rest)
        {
            var fields = Targets(t => t.Kind == TargetKind.Field);
            Target target = null;
            var text = "";
            if (rest.StartsWith("\"") && rest.IndexOf('"', 1) is var end && end > 0)
            {
                target = Find(fields, rest.Substring(1, end - 1), "field");
                text = rest.Substring(end + 1).TrimStart();
            }
            else
            {
                var cuts = Enumerable.Range(0, rest.Length).Where(i => rest[i] == ' ').Append(rest.Length).Reverse().ToList();
                foreach (var exact in new[] { true, false })
                    foreach (var cut in cuts.Where(_ => target == null))
                    {
                        var name = rest.Substring(0, cut).Trim().ToLowerInvariant();
                        target = fields.FirstOrDefault(f => f.Keys.Any(k => exact ? k.ToLowerInvariant() == name : name.Length > 0 && k.ToLowerInvariant().Contains(name)));
                        text = target == null ? "" : rest.Substring(cut).Trim();
                    }

                if (target == null)
                    throw Fail("no field matches '" + rest + "'");
            }

            if (!target.Enabled)
                throw Fail("'" + target.Text + "' is disabled");
            if (target.Element is Picker picker)
            {
                var index = picker.Items.ToList().FindIndex(i => string.Equals(i, text, StringComparison.OrdinalIgnoreCase));
                if (index < 0)
                    throw Fail("'" + target.Text + "' has no item '" + text + "'");
                // The item is set at once and no list of items opens, whereas tapping a Picker on
                // a phone first shows its items to choose from.
                DeviceOs.Post(() => ((IElementController)picker).SetValueFromRenderer(Picker.SelectedIndexProperty, index));
                return;
            }

            // As a keyboard does: focus, one change per key, the done key, focus gone.
            var input = (InputView)target.Element;
            var controller = (IElementController)input;
            var value = input.MaxLength >= 0 && text.Length > input.MaxLength ? text.Substring(0, input.MaxLength) : text;
            DeviceOs.Post(() =>
            {
                controller.SetValueFromRenderer(VisualElement.IsFocusedProperty, true);
                if (!string.IsNullOrEmpty(input.Text))
                    controller.SetValueFromRenderer(InputView.TextProperty, "");
            });
            RunPending();
            for (var i = 1; i <= value.Length; i++)
            {
                var typed = value.Substring(0, i);
                DeviceOs.Post(() => controller.SetValueFromRenderer(InputView.TextProperty, typed));
                RunPending();
            }

            DeviceOs.Post(() =>
            {
                (input as Entry)?.SendCompleted();
                (input as Editor)?.SendCompleted();
                controller.SetValueFromRenderer(VisualElement.IsFocusedProperty, false);
            });
        }

        /// <summary>Completes the web sign-in the app opened: posts the sign-in form as the browser would and follows the answer.</summary>
        private void SignIn(string rest)
        {
            var parts = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 2)
                throw new InvalidOperationException("usage: signin <email> <password>");
            var authorize = Server.Settings["AuthorizeUrl"];
            string url;
            lock (DeviceOs.ExternalIntents)
                url = DeviceOs.ExternalIntents.Select(i => i.Data?.ToString()).LastOrDefault(u => u != null && u.StartsWith(authorize));
            if (url == null)
                throw Fail("the app has not opened the sign-in page (" + authorize + ")");

            var form = new Uri(url).Query.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries)
                .Select(p => p.Split('=', 2))
                .ToDictionary(p => WebUtility.UrlDecode(p[0]), p => p.Length > 1 ? WebUtility.UrlDecode(p[1]) : "");
            form["email"] = parts[0];
            form["password"] = parts[1];
            // Unlike a browser, which sends its cookies and follows an http or https redirect by
            // itself, this request sends no cookies and follows no redirect. An http(s) Location
            // is only reported as the browser page, and only a redirect to another scheme is
            // handed to the app.
            using var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, UseCookies = false });
            using var response = http.PostAsync(url.Split('?')[0], new FormUrlEncodedContent(form)).GetAwaiter().GetResult();
            var location = response.Headers.Location?.ToString();
            if ((int)response.StatusCode / 100 == 3 && location != null && !location.StartsWith("http"))
            {
                if (!DeviceOs.OpenUri(location))
                    throw Fail("no activity of the app opens '" + location + "'");
                return;
            }

            var page = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            page = Regex.Replace(page, @"<(script|style)[^>]*>.*?</\1>", " ", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            _browserPage = (response.IsSuccessStatusCode ? "" : (int)response.StatusCode + " ")
                + (location != null ? "redirected to " + location : ScreenReader.Clean(WebUtility.HtmlDecode(Regex.Replace(page, "<[^>]+>", " "))));
        }

        private InvalidOperationException Fail(string message) => new InvalidOperationException(message + "\n" + Screen());
    }
}
