// The example host: starts the engine with the two scenes, then turns typed commands into frames, touches, clicks,
// typing and the collisions and triggers that the engine's physics would report.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static class Host
{
    /// <summary>
    /// Registers both builders, queues Splash and runs one frame. Engine.Frame builds a queued
    /// scene only at the end of a frame, so afterwards the Splash objects exist and have had Awake,
    /// but their Start waits for the next frame a command runs.
    /// </summary>
    public static void Start()
    {
        Scenes.Register();
        UnityEngine.SceneManagement.SceneManager.LoadScene("Splash");
        Engine.Frame();
    }

    public static int Main(string[] args)
    {
        Start();
        // A script file named as the first argument is read in place of standard input.
        var input = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
        for (string line; (line = input.ReadLine()) != null;)
        {
            // Everything after '#' is a comment and blank lines are skipped. Each command is
            // echoed with "> " so the output lines up with the command that caused it.
            line = line.Split('#')[0].Trim();
            if (line.Length == 0) continue;
            Console.WriteLine("> " + line);
            Do(line);
        }
        return 0;
    }

    /// <summary>
    /// Only objects active in the hierarchy count, and the first match in creation order wins, so a
    /// hidden object of the same name is passed over.
    /// </summary>
    static GameObject Find(string name) => Engine.Objects.FirstOrDefault(o => o.name == name && o.activeInHierarchy);

    static GameObject Player() => Engine.Objects.FirstOrDefault(o => o.CompareTag("Player") && o.activeInHierarchy);

    public static void Do(string line)
    {
        // The line is split into at most three words, so the last keeps its spaces: "type
        // inp_review great game" gives "type", "inp_review" and "great game". Repeated spaces are
        // collapsed by RemoveEmptyEntries.
        var words = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        string Arg(int i) => words.Length > i ? words[i] : "";
        // A missing argument becomes "", which float.Parse rejects. So "wait" on its own reaches
        // the FormatException handler below and prints "not a number".
        float Num(int i) => float.Parse(Arg(i), CultureInfo.InvariantCulture);
        try
        {
            switch (words[0])
            {
                // Engine.Run runs round(seconds / 0.02) frames, so "wait 1.5" runs 75.
                case "wait": Engine.Run(Num(1)); break;
                case "drag": Drag(Num(1), Num(2)); break;
                case "release": Engine.Release(); break;
                case "click": Click(Arg(1)); break;
                case "type": Type(Arg(1), Arg(2)); break;
                case "hit": Hit(Arg(1)); break;
                case "finish": Finish(); break;
                case "show": Console.Write(Show()); break;
                default: Console.WriteLine("unknown command: " + words[0]); break;
            }
        }
        catch (FormatException)
        {
            Console.WriteLine("not a number in: " + line);
        }
    }

    /// <summary>
    /// If the button is up, the drag first presses at the screen centre, (540, 960) on the 1080 by
    /// 1920 screen, and runs that frame so scripts see the press. Later drags keep the hold and
    /// only move the pointer, so "drag 100 0" then "drag 50 0" leaves it at x 690 until "release".
    /// </summary>
    static void Drag(float dx, float dy)
    {
        if (!Input.GetMouseButton(0))
        {
            Engine.Press(new Vector3(Screen.width / 2f, Screen.height / 2f));
            Engine.Frame();
        }
        Input.mousePosition += new Vector3(dx, dy);
        Engine.Frame();
    }

    /// <summary>
    /// Runs the button's listeners at once without advancing a frame. A button that is disabled or
    /// not interactable is refused, which is how Scenes.Hide leaves the buttons on hidden panels.
    /// </summary>
    static void Click(string name)
    {
        var button = Find(name)?.GetComponent<Button>();
        if (button == null) Console.WriteLine("no shown button " + name);
        else if (!button.enabled || !button.interactable) Console.WriteLine(name + " is not interactable");
        else Safely(button.onClick.Invoke);
    }

    /// <summary>
    /// Sets the text first, then fires value-changed and then end-edit with the same text, in the
    /// order typing and then leaving the field would.
    /// </summary>
    static void Type(string name, string text)
    {
        var field = Find(name)?.GetComponent<InputField>();
        if (field == null) { Console.WriteLine("no shown input field " + name); return; }
        field.text = text;
        Safely(() => field.onValueChanged.Invoke(text));
        Safely(() => field.onEndEdit.Invoke(text));
    }

    /// <summary>
    /// Prints a handler's exception instead of letting it end the whole script.
    /// </summary>
    static void Safely(Action handler)
    {
        try { handler(); }
        catch (Exception e) { Console.WriteLine("Exception in handler: " + e.GetType().Name + ": " + e.Message); }
    }

    /// <summary>
    /// Picks the live Obstacle with that tag that is nearest the player. It sends OnCollisionEnter
    /// to the player first and then to the obstacle, each with a Collision naming the other; no
    /// frame runs.
    /// </summary>
    static void Hit(string tag)
    {
        var player = Player();
        if (player == null) { Console.WriteLine("no player"); return; }
        var p = player.transform.position;
        var other = Engine.Live<Obstacle>().Where(o => o.CompareTag(tag)).OrderBy(o => (o.transform.position - p).magnitude).FirstOrDefault();
        if (other == null) { Console.WriteLine("no obstacle tagged " + tag); return; }
        Engine.Send(player, "OnCollisionEnter", new Collision(other.gameObject));
        Engine.Send(other.gameObject, "OnCollisionEnter", new Collision(player));
    }

    static void Finish()
    {
        var player = Player();
        // Only the first live EndLevelTrigger is used. Its object is sent OnTriggerEnter with the
        // player's Collider, as a physics trigger would send it.
        var line = Engine.Live<EndLevelTrigger>().FirstOrDefault();
        if (player == null || line == null) Console.WriteLine("no player or finish line");
        else Engine.Send(line.gameObject, "OnTriggerEnter", player.GetComponent<Collider>());
    }

    public static string Show()
    {
        // A fixed "\n" line ending and invariant formatting keep the text independent of platform
        // and culture. F gives two decimals, so 3.14159 becomes "3.14".
        var s = new StringWriter { NewLine = "\n" };
        string F(float f) => f.ToString("0.00", CultureInfo.InvariantCulture);
        s.WriteLine("scene " + Engine.Scene + ", saved level " + SaveLoadManager.getLevel());
        var gm = GameManager.instance;
        // The lines in this block read the objects that Scenes.Game wires, so they print only
        // while GameManager.instance is set.
        if (gm != null)
        {
            s.WriteLine("running " + GameManager.isRunning + ", bar " + F(gm.uiManager.imgs.img_bar.fillAmount));
            s.WriteLine("player " + F(gm.levelGenerator.playerController.transform.position.y) + ", camera " +
                F(gm.cameraController.rigid.transform.position.y) + ", finish line " + F(gm.levelGenerator.finishLine.transform.position.y));
            // A pnl_ object counts as shown only if its Image is enabled and not transparent.
            // pnl_inGame has no Image, so it is never listed.
            var panels = Engine.Objects.Where(o => o.name.StartsWith("pnl_") && o.GetComponent<Image>() is Image bg && bg.enabled && bg.color.a > 0);
            s.WriteLine("panels: " + string.Join(", ", panels.Select(o => o.name)));
            // Obstacles are counted per tag, and the groups are sorted by tag.
            var obstacles = Engine.Live<Obstacle>().GroupBy(o => o.tag).OrderBy(g => g.Key);
            s.WriteLine("obstacles: " + string.Join(", ", obstacles.Select(g => g.Key + " " + g.Count())));
        }
        // A UI Text must be enabled and visible to be listed, while a TextMesh is listed whenever
        // its object is active.
        var texts = Engine.Live<Text>().Where(t => t.enabled && t.color.a > 0).Select(t => t.name + "=" + t.text)
            .Concat(Engine.Live<TextMesh>().Select(t => t.name + "=" + t.text));
        s.WriteLine("texts: " + string.Join(", ", texts));
        // Labels holds what OnGUI drew in the last frame, because Engine.Frame clears it just
        // before calling OnGUI.
        if (Engine.Labels.Count > 0) s.WriteLine("labels: " + string.Join(", ", Engine.Labels));
        return s.ToString();
    }
}
