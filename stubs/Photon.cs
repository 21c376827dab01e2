// Stand-in for Photon PUN, the game's networking: offline mode, the local player and each view's
// owner. There is no network; a view is the local machine's when its owner is the local player.
using UnityEngine;

namespace Photon.Pun
{
    public static class PhotonNetwork
    {
        public static bool OfflineMode { get; set; }
        public static Photon.Realtime.Player LocalPlayer { get; } = new Photon.Realtime.Player();
    }

    public class PhotonView : MonoBehaviour
    {
        public Photon.Realtime.Player Owner { get; set; }
        public bool IsMine => Owner == PhotonNetwork.LocalPlayer;
    }
}

namespace Photon.Realtime
{
    public class Player
    {
        public string NickName { get; set; }
    }
}
