// Stand-in for the engine's window and input: there is no renderer, so the window is printed as
// text and input comes as console commands, one a line on standard input, while frames go on.
// After each command it prints "ok" or "error: ...". Logs go to standard error.
// Setting UNITY_UNPACED=1 runs frames without pacing them to real time, and only while a command
// runs (one frame for each command, more for wait and until).
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    internal static class Host
    {
        static readonly BlockingCollection<string> input = new BlockingCollection<string>();
        static TMP_InputField lastTyped;

        internal static void Run()
        {
            Player.Unpaced = Environment.GetEnvironmentVariable("UNITY_UNPACED") == "1";
            var reader = new Thread(() =>
            {
                string line;
                while ((line = Console.In.ReadLine()) != null) input.Add(line);
                input.Add("quit");
            }) { IsBackground = true };
            reader.Start();

            Func<bool> pending = null;
            while (!Player.Quitted)
            {
                // Input is taken once the first frame has run its Start messages, as a window
                // takes input only once it shows.
                // Unpaced, frames run only for commands, so game time moves on only as they ask.
                string line = null;
                if (pending == null && Time.frameCount > 0 && (Player.Unpaced ? (line = input.Take()) != null : input.TryTake(out line)))
                {
                    try
                    {
                        pending = Execute(line.Trim());
                    }
                    catch (Exception e)
                    {
                        Reply("error: " + e.Message);
                    }
                }
                Player.Frame();
                if (pending != null)
                {
                    try
                    {
                        if (pending()) pending = null;
                    }
                    catch (Exception e)
                    {
                        Reply("error: " + e.Message);
                        pending = null;
                    }
                }
            }
            Console.Out.Flush();
        }

        static void Reply(string text)
        {
            Console.Out.WriteLine(text);
            Console.Out.Flush();
        }

        static bool Ok() { Reply("ok"); return true; }

        /// <summary>Runs a command; returns a check run after each frame until it is done, or null.</summary>
        static Func<bool> Execute(string line)
        {
            if (line.Length == 0 || line.StartsWith("#")) return null;
            var parts = line.Split(new[] { ' ' }, 2);
            string cmd = parts[0], rest = parts.Length > 1 ? parts[1] : "";
            switch (cmd)
            {
                case "tree":
                    Reply(Tree(rest.Trim()));
                    return Ok;
                case "click":
                    Click(Resolve(rest.Trim()));
                    return Ok;
                case "pointer":
                {
                    var p = rest.Split(new[] { ' ' }, 2);
                    Pointer(Resolve(p[1].Trim()), p[0]);
                    return Ok;
                }
                case "mouse":
                {
                    var p = rest.Split(' ');
                    if (p.Length >= 3) Input.mousePosition = new Vector3(F(p[1]), F(p[2]), 0);
                    if (p[0] == "down") Input.Mouse(0, true);
                    else if (p[0] == "up") Input.Mouse(0, false);
                    else if (p[0] != "move") throw new Exception("mouse down|up|move x y");
                    return Ok;
                }
                case "type":
                {
                    var p = rest.Split(new[] { ' ' }, 2);
                    var field = Resolve(p[0]).GetComponent<TMP_InputField>() ?? throw new Exception("no input field at " + p[0]);
                    field.text = p.Length > 1 ? p[1] : "";
                    lastTyped = field;
                    return Ok;
                }
                case "key":
                {
                    var key = (KeyCode)Enum.Parse(typeof(KeyCode), rest.Trim());
                    Input.PressKey(key);
                    if ((key == KeyCode.Return || key == KeyCode.KeypadEnter) && lastTyped)
                    {
                        var field = lastTyped;
                        Player.AddUpdateHook(() => { field.EndEdit(); return true; }, false);
                    }
                    return Ok;
                }
                case "set":
                {
                    var p = rest.Split(new[] { ' ' }, 2);
                    var go = Resolve(p[0]);
                    var v = p[1].Trim();
                    if (!go.activeInHierarchy) throw new Exception(go.name + " is not active");
                    if (!Interactable(go) || go.GetComponent<Selectable>() is Selectable sel && !sel.interactable) throw new Exception(go.name + " is not interactable");
                    if (go.GetComponent<Slider>() is Slider s) s.value = F(v);
                    else if (go.GetComponent<Toggle>() is Toggle t) t.isOn = v == "1" || v.Equals("true", StringComparison.OrdinalIgnoreCase) || v == "on";
                    else if (go.GetComponent<TMP_Dropdown>() is TMP_Dropdown d) d.value = int.Parse(v);
                    else throw new Exception("nothing to set at " + p[0]);
                    return Ok;
                }
                case "wait":
                {
                    double until = Time.timeAsDouble + F(rest);
                    return () => Time.timeAsDouble >= until && Ok();
                }
                case "until":
                {
                    var p = rest.Split(new[] { ' ' }, 2);
                    double limit = Time.timeAsDouble + F(p[0]);
                    var realLimit = DateTime.UtcNow.AddSeconds(F(p[0]));
                    string text = p.Length > 1 ? p[1] : "";
                    // Unpaced, game time runs ahead: what the program waits for outside itself
                    // (servers, processes) also gets that long in real time.
                    return () =>
                    {
                        if (Time.frameCount % 5 == 0 && Tree("").Contains(text)) return Ok();
                        if (Time.timeAsDouble >= limit && DateTime.UtcNow >= realLimit) throw new Exception($"not shown within {p[0]} s: {text}");
                        return false;
                    };
                }
                case "quit":
                    Application.Quit();
                    return Ok;
                default:
                    throw new Exception("unknown command " + cmd);
            }
        }

        static float F(string s) => float.Parse(s.Trim(), CultureInfo.InvariantCulture);

        internal static GameObject Resolve(string path)
        {
            var segs = path.Trim('/').Split(new[] { '/' }, 2);
            foreach (var root in Player.AllObjects(true).Where(g => g.transform.parent == null && g.name == segs[0]))
            {
                var t = segs.Length == 1 ? root.transform : root.transform.Find(segs[1]);
                if (t != null) return t.gameObject;
            }
            throw new Exception("no object at " + path);
        }

        /// <summary>No CanvasGroup above it locks it or lets input through.</summary>
        static bool Interactable(GameObject go)
        {
            // The walk always goes on to the root; Unity stops at a CanvasGroup whose
            // ignoreParentGroups is set, so groups above that one do not count there.
            for (var t = go.transform; t != null; t = t.parent)
                foreach (var g in t.gameObject.components.OfType<CanvasGroup>())
                    if (!g.interactable || !g.blocksRaycasts) return false;
            return true;
        }

        static void Pointer(GameObject go, string kind, bool quiet = false)
        {
            if (!go.activeInHierarchy)
            {
                if (quiet) return;
                throw new Exception(go.name + " is not active");
            }
            var data = new PointerEventData { pointerId = -1, position = Input.mousePosition };
            var type = (EventTriggerType)Enum.Parse(typeof(EventTriggerType), "Pointer" + char.ToUpper(kind[0]) + kind.Substring(1));
            // Only EventTrigger entries, and for up also IPointerUpHandler components, get the
            // event here, and only on this object; Unity passes each event to every handler of its
            // kind on the object, and a press with no handler there goes up to the nearest parent
            // that has one.
            foreach (var c in go.components.ToList())
            {
                if (c is EventTrigger et) et.Execute(type, data);
                if (type == EventTriggerType.PointerUp && c is IPointerUpHandler up) up.OnPointerUp(data);
            }
        }

        static void Click(GameObject go)
        {
            if (!go.activeInHierarchy) throw new Exception(go.name + " is not active");
            var sel = go.GetComponent<Selectable>();
            if (sel != null && (!sel.interactable || !Interactable(go))) throw new Exception(go.name + " is not interactable");
            if (sel == null && !Interactable(go)) throw new Exception(go.name + " is not interactable");
            // What a click does may hide the object: later events then go nowhere, as in Unity.
            Pointer(go, "down");
            Pointer(go, "up", true);
            if (!go.activeInHierarchy) return;
            // Here onClick always runs before any EventTrigger's PointerClick entry; Unity sends
            // the click to the object's click handlers in component order.
            if (sel is Button b) b.onClick.Invoke();
            else if (sel is Toggle t) t.isOn = !t.isOn;
            else if (sel is TMP_Dropdown d) d.Show();
            Pointer(go, "click", true);
        }

        internal static string Tree(string path)
        {
            var sb = new StringBuilder();
            if (path.Length == 0)
            {
                sb.Append($"window {Screen.width}x{Screen.height}\n");
                foreach (var root in Player.AllObjects(false).Where(g => g.transform.parent == null).ToList())
                    Write(sb, root, 0);
            }
            else
            {
                var go = Resolve(path);
                if (go.activeInHierarchy) Write(sb, go, 0);
            }
            return sb.ToString().TrimEnd('\n');
        }

        /// <summary>A colour other than plain white, as RRGGBBAA.</summary>
        static void Colour(StringBuilder sb, Color c)
        {
            if (c.r == 1 && c.g == 1 && c.b == 1 && c.a == 1) return;
            int B(float f) => (int)Math.Round(Mathf.Clamp01(f) * 255);
            sb.Append($" color={B(c.r):X2}{B(c.g):X2}{B(c.b):X2}{B(c.a):X2}");
        }

        static void Write(StringBuilder sb, GameObject go, int depth)
        {
            sb.Append(' ', depth * 2).Append(go.name);
            if (go.transform is RectTransform rt && (rt.sizeDelta.x != 0 || rt.sizeDelta.y != 0)) sb.Append($" size={rt.sizeDelta.x}x{rt.sizeDelta.y}");
            foreach (var c in go.components)
            {
                switch (c)
                {
                    case TMP_Text t:
                        sb.Append($" text=\"{t.text.Replace("\n", "\\n")}\"");
                        if (t.enableVertexGradient) sb.Append(" gradient");
                        if (t.fontSharedMaterial) sb.Append(" material=" + t.fontSharedMaterial.name);
                        Colour(sb, t.color);
                        break;
                    case Button b: sb.Append(b.interactable ? " button" : " button(disabled)"); break;
                    case Toggle t: sb.Append(t.isOn ? " toggle=on" : " toggle=off").Append(t.interactable ? "" : "(disabled)"); break;
                    case Slider s: sb.Append(" slider=" + s.value.ToString(CultureInfo.InvariantCulture)).Append(s.interactable ? "" : "(disabled)"); break;
                    case TMP_InputField f: sb.Append($" input=\"{f.text}\""); break;
                    case TMP_Dropdown d: sb.Append($" dropdown={d.value} [{string.Join("|", d.options.Select(o => o.text))}]"); break;
                    case CanvasGroup g: sb.Append(" alpha=" + g.alpha.ToString("0.##", CultureInfo.InvariantCulture)).Append(g.interactable ? "" : " locked").Append(g.blocksRaycasts ? "" : " noinput"); break;
                    case Image i:
                        Colour(sb, i.color);
                        if (!i.enabled) sb.Append(" image(off)");
                        else if (i.sprite) sb.Append(" sprite=" + (i.sprite.name.Length > 0 ? i.sprite.name : $"{i.sprite.rect.width}x{i.sprite.rect.height}"));
                        if (i.fillAmount < 1) sb.Append(" fill=" + i.fillAmount.ToString("0.##", CultureInfo.InvariantCulture));
                        break;
                    case RawImage r: if (r.texture) sb.Append($" texture={r.texture.width}x{r.texture.height}"); break;
                    case GridLayoutGroup l: sb.Append($" cells={l.cellSize.x:0.#}x{l.cellSize.y:0.#}"); break;
                    case UnityEngine.Video.VideoPlayer v: sb.Append(v.isPlaying ? " video=playing" : " video=stopped").Append($" time={v.time:0.0}"); break;
                    case Camera cam: sb.Append($" camera size={cam.orthographicSize:0.##} at ({cam.transform.position.x:0.##}, {cam.transform.position.y:0.##})"); break;
                    case Shapes2D.Shape sh: sb.Append($" angles={sh.settings.startAngle:0}-{sh.settings.endAngle:0}"); break;
                }
            }
            sb.Append('\n');
            foreach (var child in go.transform.children.ToList())
                if (child.gameObject.activeSelf) Write(sb, child.gameObject, depth + 1);
        }
    }
}
