// Stand-in for the classes of ROUNDS itself that the plug-in reads: players, their data, the
// managers and the main camera. The game is not on this machine.
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

public class Player : MonoBehaviour
{
    public CharacterData data;
    public int playerID;
}

public class CharacterData : MonoBehaviour
{
    public bool dead;
    public PhotonView view;
}

/// <summary>The component that the game's bots carry.</summary>
public class PlayerAI : MonoBehaviour
{
}

public class PlayerManager : MonoBehaviour
{
    public static PlayerManager instance;

    public List<Player> players = new List<Player>();

    private void Awake() => instance = this;
}

public class MapManager : MonoBehaviour
{
    public static MapManager instance;

    /// <summary>The map being played, or null between maps.</summary>
    public object currentMap;

    private void Awake() => instance = this;
}

public class MainCam : MonoBehaviour
{
    public static MainCam instance;

    public Camera cam;

    private void Awake() => instance = this;
}

public static class GameManager
{
    public static bool lockInput;
}

public static class DevConsole
{
    public static bool isTyping;
}

public class PlayerSkin
{
    public Color winText;
}

public static class PlayerSkinBank
{
    private static readonly Color[] s_winText =
    {
        new Color(1f, 0.5f, 0.2f), new Color(0.2f, 0.5f, 1f), new Color(1f, 0.25f, 0.25f), new Color(0.3f, 0.9f, 0.3f),
    };

    public static PlayerSkin GetPlayerSkinColors(int team) => new PlayerSkin { winText = s_winText[team % s_winText.Length] };
}
