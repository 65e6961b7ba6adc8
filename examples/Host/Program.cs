// The host: does Unity's part for the game's scripts. It builds the scene (Scene.cs), runs frames
// and feeds input from typed commands, one a line, and prints each thing the player would see or
// hear, or that leaves the device, as it happens.
// Usage: dotnet run --project examples/Host -- SAVEFOLDER [CLOUDFOLDER]
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI.Extensions;

public class Host
{
    private readonly Action<string> m_output;

    public Game Game { get; private set; }

    public Host(string saveFolder, string cloudFolder, Action<string> output, int seed = 1)
    {
        m_output = output;
        Game = Scene.Build(saveFolder, cloudFolder ?? Path.Combine(saveFolder, "cloud"), output, seed);
    }

    public static void Main(string[] args)
    {
        if (args.Length < 1)
        {
            Console.Error.WriteLine("usage: Host SAVEFOLDER [CLOUDFOLDER]");
            Environment.Exit(2);
        }
        var host = new Host(args[0], args.Length > 1 ? args[1] : null, Console.WriteLine, Environment.TickCount);
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            try
            {
                host.Execute(line);
            }
            catch (Exception e)
            {
                Console.WriteLine("error: " + (e.InnerException ?? e).Message);
            }
        }
    }

    public void Frames(int count)
    {
        for (int i = 0; i < count; i++) EngineHost.Step();
    }

    private static float Number(string text) { return float.Parse(text, CultureInfo.InvariantCulture); }

    /// <summary>Runs one command line.</summary>
    public void Execute(string line)
    {
        string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return;
        string rest = line.Trim().Substring(words[0].Length).Trim();
        switch (words[0])
        {
            case "frames": Frames(int.Parse(words[1])); break;
            case "touch":
            case "drag": Mouse(new Vector3(Number(words[1]), Number(words[2])), true); break;
            case "release": Mouse(Input.mousePosition, false); break;
            case "pull": Pull(Number(words[1])); break;
            case "key": Key((KeyCode)Enum.Parse(typeof(KeyCode), words[1], true)); break;
            case "call": Call(words[1], words.Skip(2).ToArray()); break;
            case "exit": ExitState(words[1]); break;
            case "dialog":
                if (!NativeDialogs.Tap(rest)) m_output("error: no open dialog has " + rest);
                break;
            case "pause": EngineHost.Broadcast("OnApplicationPause", true); break;
            case "resume": EngineHost.Broadcast("OnApplicationPause", false); break;
            case "scroll": Live<HorizontalScrollSnap>().GoToScreen(int.Parse(words[1])); break;
            case "state": m_output(State()); break;
            default: m_output("error: unknown command " + words[0]); break;
        }
    }

    public void Mouse(Vector3 screen, bool held)
    {
        Input.SetMouse(screen, held);
        EngineHost.Step();
    }

    public void Key(KeyCode key)
    {
        Input.SetKey(key, true);
        EngineHost.Step();
        Input.SetKey(key, false);
        EngineHost.Step();
    }

    /// <summary>Presses at the shake, drags back by that many world units over ten frames, holds
    /// while the game's touch filter settles, and lets go. The game reads the drag through its
    /// camera, which zooms out as the pull grows, so each frame aims through the camera as it is.</summary>
    public void Pull(float distance)
    {
        Camera camera = Game.Camera;
        Vector3 shake = Game.Milkshake.transform.position + new Vector3(0, 0.3f, 0);
        Vector3 start = camera.WorldToScreenPoint(shake);
        Mouse(new Vector3(start.x, start.y), true);
        for (int i = 1; i <= 30; i++)
        {
            float worldX = shake.x - distance * Mathf.Min(1f, i / 10f);
            float halfWidth = camera.orthographicSize * Screen.width / Screen.height;
            Mouse(new Vector3(((worldX - 5f) / halfWidth + 1f) / 2f * Screen.width, start.y), true);
        }
        Mouse(Input.mousePosition, false);
    }

    private static T Live<T>() where T : Component
    {
        return (T)Find(typeof(T).Name);
    }

    /// <summary>The live component of that type, or with "TYPE[N]" the N-th (0 the first made).</summary>
    private static Component Find(string typeName)
    {
        int index = 0;
        int bracket = typeName.IndexOf('[');
        if (bracket > 0)
        {
            index = int.Parse(typeName.Substring(bracket + 1).TrimEnd(']'));
            typeName = typeName.Substring(0, bracket);
        }
        var all = UnityEngine.Object.FindObjectsOfType(typeof(Component)).Cast<Component>().Where(c => c.GetType().Name == typeName).ToList();
        if (all.Count == 0)
            all = EngineHost.AllComponents().Where(c => c.GetType().Name == typeName && c.transform.root.name != "Assets").ToList();
        if (all.Count <= index) throw new InvalidOperationException("no live " + typeName + (index > 0 ? " number " + index : ""));
        return all[index];
    }

    /// <summary>What a button or an animation event does: METHOD of the live TYPE component.</summary>
    public void Call(string target, params string[] args)
    {
        string[] parts = target.Split('.');
        Component component = Find(parts[0]);
        MethodInfo method = component.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
            .First(m => m.Name == parts[1] && m.GetParameters().Length == args.Length);
        object[] values = method.GetParameters().Select((p, i) => Convert(args[i], p.ParameterType)).ToArray();
        method.Invoke(component, values);
    }

    private static object Convert(string text, Type type)
    {
        if (type == typeof(int)) return int.Parse(text);
        if (type == typeof(float)) return Number(text);
        if (type == typeof(bool)) return bool.Parse(text);
        if (type == typeof(GameObject)) return EngineHost.AllComponents().Select(c => c.gameObject).First(g => g.name == text && g.transform.root.name != "Assets");
        return text;
    }

    /// <summary>An animator state ends: OnStateExit of that StateMachineBehaviour.</summary>
    public void ExitState(string behaviourName)
    {
        foreach (Animator animator in EngineHost.AllComponents().OfType<Animator>().Where(a => a.transform.root.name != "Assets"))
        {
            StateMachineBehaviour behaviour = animator.m_behaviours.FirstOrDefault(b => b.GetType().Name == behaviourName);
            if (behaviour != null)
            {
                behaviour.OnStateExit(animator, new AnimatorStateInfo(), 0);
                return;
            }
        }
        m_output("error: no animator state has " + behaviourName);
    }

    private static object Field(object target, string name)
    {
        return target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);
    }

    public string State()
    {
        LevelManager levels = Game.LevelManager;
        Milkshake shake = Game.Milkshake;
        string position = "none", velocity = "none";
        if (shake != null)
        {
            Rigidbody2D body = shake.GetComponent<Rigidbody2D>();
            position = string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2})", body.position.x, body.position.y);
            velocity = string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2})", body.velocity.x, body.velocity.y);
        }
        return string.Format(CultureInfo.InvariantCulture,
            "state: level={0} challenge={1} state={2} shake={3} velocity={4} furthest={5} perfects={6} endless={7} best={8} assists={9} muted={10} language={11} paused={12} timeScale={13} wind=({14:F2}, {15:F2})",
            levels.ActiveLevelIndex + 1, levels.ActiveChallengeIndex + 1, Field(Game, "m_state"), position, velocity,
            Game.GetMaxLevelVisited() + 1, levels.GetPerfectCount(), Game.GetCurrentInfiniteScore(), Game.GetBestInfiniteScore(),
            Game.GetAdAssistChances(), Game.Muted, I2.Loc.LocalizationManager.CurrentLanguage, Game.UI.IsPaused(), Time.timeScale,
            levels.GetWindDirection().x, levels.GetWindDirection().y);
    }
}
