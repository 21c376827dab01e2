// The plug-in's start: does the host's part that ROUNDS, BepInEx and MapsExtended do in the game,
// on the stand-ins in stubs/. It builds the game's world, loads the plug-in, then runs the
// commands read from standard input, one a line (README.md lists them).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using InControl;
using MapsExt;
using Photon.Pun;
using RoundsWithBots.Extensions;
using TMPro;
using UnboundLib;
using UnityEngine;
using UnityEngine.UI;

namespace SpectatePlus.Example
{
    /// <summary>
    /// Stands in for the game and its loaders: the constructor builds the world and runs the first
    /// frame, Run applies one command line, and only the frames command advances time and prints
    /// what the camera and HUD show.
    /// </summary>
    public class Host
    {
        /// <summary>
        /// The time step handed to each engine frame, a sixtieth of a second.
        /// </summary>
        private const float FrameTime = 1f / 60f;

        private readonly Camera _camera;
        private readonly CameraHandler _cameraHandler;
        /// <summary>
        /// Photon owners by nickname, so remote players added under the same name share one owner;
        /// entries are never removed.
        /// </summary>
        private readonly Dictionary<string, Photon.Realtime.Player> _owners = new Dictionary<string, Photon.Realtime.Player>();
        /// <summary>
        /// Null until the menu command first opens it, so click, toggle and slide fail with
        /// InvalidOperationException before then.
        /// </summary>
        private GameObject _menu;

        public Host()
        {
            EngineLoop.Clear();
            Screen.width = 1920;
            Screen.height = 1080;
            Application.isFocused = true;
            InputManager.ActiveDevice = new InputDevice();

            var game = new GameObject("Game");
            game.AddComponent<PlayerManager>();
            game.AddComponent<MapManager>();
            _camera = game.AddComponent<Camera>();
            // 16:9 matches the 1920 by 1080 screen, and an orthographic size of 20 shows 40 world
            // units of height, the same as CameraHandler's starting target.
            _camera.aspect = 16f / 9f;
            _camera.orthographicSize = 20f;
            game.AddComponent<MainCam>().cam = _camera;
            _cameraHandler = game.AddComponent<CameraHandler>();

            // BepInEx puts each plug-in on its manager object; the game's first frame runs its Start.
            new GameObject("BepInEx_Manager").AddComponent<SpectatePlus>();
            EngineLoop.Frame(FrameTime);
        }

        public static void Main()
        {
            var host = new Host();
            string line;
            // One command a line, until standard input ends and ReadLine returns null.
            while ((line = Console.ReadLine()) != null)
            {
                host.Run(line);
            }
        }

        public void Run(string line)
        {
            // Runs of spaces count as one, so a blank line or a line of spaces does nothing.
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return;
            }
            // Every word after the command, rejoined with single spaces; click and toggle match it
            // against the start of a widget's label.
            string rest = string.Join(" ", words.Skip(1));
            try
            {
                switch (words[0])
                {
                    case "map":
                        // "map none" sets a plain object, which GetCurrentCustomMap reads as no
                        // custom map; "map 1920 1080 1080.9" gives a 1920 by 1080 map with
                        // viewport height 1080, the fraction cut off by the int cast.
                        MapManager.instance.currentMap = words[1] == "none" ? new object()
                            : new CustomMap { Settings = new CustomMapSettings { MapSize = new Vector2(Number(words, 1), Number(words, 2)), ViewportHeight = (int)Number(words, 3) } };
                        break;
                    case "player":
                        AddPlayer(words);
                        break;
                    case "move":
                        FindPlayer(words[1]).transform.position = new Vector3(Number(words, 2), Number(words, 3), 0f);
                        break;
                    case "kill":
                    case "revive":
                        Player player = FindPlayer(words[1]);
                        // kill marks the player dead and hides its object; revive undoes both.
                        player.data.dead = words[0] == "kill";
                        player.gameObject.SetActive(!player.data.dead);
                        break;
                    case "pick":
                        _cameraHandler.SetPickPhase(words[1] == "on");
                        break;
                    case "key":
                        // The key name is matched ignoring case; an unknown name throws
                        // ArgumentException, which the catch below reports.
                        Input.PressKey(Enum.Parse<KeyCode>(words[1], true));
                        break;
                    case "mouse":
                        Input.mousePosition = new Vector3(Number(words, 1), Number(words, 2), 0f);
                        break;
                    case "scroll":
                        Input.mouseScrollDelta = new Vector2(0f, Number(words, 1));
                        break;
                    case "pad":
                        Pad(words);
                        break;
                    case "frames":
                        // The count is truncated, so "frames 2.7" runs 2 frames, and a count of
                        // zero or less runs none but still prints the camera and HUD.
                        Frames((int)Number(words, 1));
                        break;
                    case "menu":
                        OpenMenu();
                        break;
                    case "click":
                        Widget<Button>(rest).onClick();
                        // Each change reprints the menu, so the new state of every widget shows.
                        OpenMenu();
                        break;
                    case "toggle":
                        Toggle toggle = Widget<Toggle>(rest);
                        toggle.isOn = !toggle.isOn;
                        OpenMenu();
                        break;
                    case "slide":
                        // The last word is the value and the words before it the label, so "slide
                        // Foo bar 2.5" sets the slider whose text starts with "Foo bar"; the
                        // slider itself clamps and rounds the value.
                        Widget<Slider>(string.Join(" ", words.Skip(1).SkipLast(1))).value = Number(words, words.Length - 1);
                        OpenMenu();
                        break;
                    default:
                        Console.WriteLine($"unknown command: {line}");
                        break;
                }
            }
            catch (Exception exception) when (exception is FormatException || exception is IndexOutOfRangeException
                || exception is ArgumentException || exception is InvalidOperationException)
            {
                Console.WriteLine($"cannot run \"{line}\": {exception.Message}");
            }
        }

        /// <summary>
        /// The invariant culture makes a dot the decimal mark on any locale; a missing word throws
        /// FormatException, with a clearer message than the array's IndexOutOfRangeException.
        /// </summary>
        private static float Number(string[] words, int index)
        {
            if (index >= words.Length)
            {
                throw new FormatException("a number is missing");
            }
            return float.Parse(words[index], CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Takes "player ID KIND X Y [NAME]". The kind is checked before any object is made. Only
        /// remote players get the named owner, so IsMine is false for them alone; only bot sets the
        /// bot flag, and only ai adds PlayerAI.
        /// </summary>
        private void AddPlayer(string[] words)
        {
            string kind = words[2];
            if (kind != "human" && kind != "bot" && kind != "ai" && kind != "remote")
            {
                throw new FormatException($"no player kind {kind}");
            }
            var body = new GameObject("Player");
            body.transform.position = new Vector3(Number(words, 3), Number(words, 4), 0f);
            Player player = body.AddComponent<Player>();
            player.playerID = (int)Number(words, 1);
            player.data = body.AddComponent<CharacterData>();
            player.data.view = body.AddComponent<PhotonView>();
            string name = words.Length > 5 ? words[5] : "";
            if (!_owners.TryGetValue(name, out Photon.Realtime.Player owner))
            {
                owner = _owners[name] = new Photon.Realtime.Player { NickName = name };
            }
            player.data.view.Owner = kind == "remote" ? owner : PhotonNetwork.LocalPlayer;
            player.data.GetAdditionalData().IsBot = kind == "bot";
            if (kind == "ai")
            {
                body.AddComponent<PlayerAI>();
            }
            PlayerManager.instance.players.Add(player);
        }

        /// <summary>
        /// Compares the ID as text, so "move 01" doesn't find player 1; with repeated IDs the first
        /// added wins, and no match throws ArgumentException.
        /// </summary>
        private static Player FindPlayer(string id)
        {
            return PlayerManager.instance.players.FirstOrDefault(p => p.playerID.ToString() == id)
                ?? throw new ArgumentException($"no player {id}");
        }

        /// <summary>
        /// D-pad and bumper presses last for the next frame only, while the stick keeps its vector
        /// until the next stick command.
        /// </summary>
        private static void Pad(string[] words)
        {
            InputDevice device = InputManager.ActiveDevice;
            switch (words[1])
            {
                case "dpadleft": device.DPadLeft.Press(); break;
                case "dpadright": device.DPadRight.Press(); break;
                case "dpaddown": device.DPadDown.Press(); break;
                case "lb": device.LeftBumper.Press(); break;
                case "rb": device.RightBumper.Press(); break;
                case "stick": device.RightStick.Vector = new Vector2(Number(words, 2), Number(words, 3)); break;
                default: throw new FormatException($"no pad control {words[1]}");
            }
        }

        /// <summary>
        /// Prints the camera's x, y and orthographic size after the last frame, then the HUD texts
        /// joined by " | ", or "-" when nothing was drawn.
        /// </summary>
        private void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                EngineLoop.Frame(FrameTime);
            }
            Vector3 position = _camera.transform.position;
            Console.WriteLine($"camera {Show(position.x)} {Show(position.y)} size {Show(_camera.orthographicSize)}");
            Console.WriteLine("hud: " + (GUI.Drawn.Count > 0 ? string.Join(" | ", GUI.Drawn) : "-"));
        }

        // Rounded first, so that a value just below zero doesn't show as -0.00.
        private static string Show(float value) => (Math.Round(value, 2) + 0.0).ToString("0.00", CultureInfo.InvariantCulture);

        /// <summary>Opens ESC, Options, Spectate+: the menu is built on its first opening, then kept.</summary>
        private void OpenMenu()
        {
            // The last menu registered under the plug-in's name is used, so a later registration
            // of that name takes the place of an earlier one here.
            if (_menu == null)
            {
                ModMenu registered = Unbound.Menus.LastOrDefault(m => m.Name == SpectatePlus.ModName)
                    ?? throw new InvalidOperationException("no menu registered");
                _menu = new GameObject(registered.Name);
                registered.Build(_menu);
            }
            // Prints the widgets in child order. A toggle is tested before a slider and a slider
            // before a button, so a widget carrying more than one control is listed under the
            // first match.
            for (int i = 0; i < _menu.transform.childCount; i++)
            {
                GameObject widget = _menu.transform.GetChild(i).gameObject;
                string text = widget.GetComponent<TextMeshProUGUI>().text;
                if (widget.GetComponent<Toggle>() is Toggle toggle)
                {
                    Console.WriteLine($"toggle {(toggle.isOn ? "on" : "off")} {text}");
                }
                else if (widget.GetComponent<Slider>() is Slider slider)
                {
                    Console.WriteLine($"slider {text} = {slider.value.ToString(CultureInfo.InvariantCulture)}");
                }
                else
                {
                    Console.WriteLine($"{(widget.GetComponent<Button>() != null ? "button" : "text")} {text}");
                }
            }
        }

        /// <summary>
        /// Matches the first active widget of type T whose label starts with the text, by ordinal
        /// comparison, so "Foo" matches "Foo bar" and also any later "Foo..." label that comes
        /// first in the hierarchy.
        /// </summary>
        private T Widget<T>(string text) where T : Component
        {
            if (_menu == null)
            {
                throw new InvalidOperationException("the menu is not open");
            }
            return _menu.GetComponentsInChildren<T>(false).FirstOrDefault(w => w.GetComponent<TextMeshProUGUI>().text.StartsWith(text, StringComparison.Ordinal))
                ?? throw new InvalidOperationException($"no such widget: {text}");
        }
    }
}
