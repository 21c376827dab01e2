// Stand-in for MapsExtended, the mod of large custom maps: the current custom map's settings and
// the CameraHandler that aims the main camera each frame. The plug-in finds both by name.
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace MapsExt
{
    public class CustomMapSettings
    {
        /// <summary>In pixels, as is the viewport's height.</summary>
        public Vector2 MapSize { get; set; }
        public int ViewportHeight { get; set; }
    }

    public class CustomMap
    {
        public CustomMapSettings Settings { get; set; }
    }

    public static class MapManagerExtensions
    {
        public static CustomMap GetCurrentCustomMap(this MapManager mapManager) => mapManager.currentMap as CustomMap;
    }

    public class CameraHandler : MonoBehaviour
    {
        // 1080 pixels of a map are 40 world units.
        private const float PixelsPerUnit = 27f;

        private Vector2 _targetPosition;
        private float _targetSize = 20f;
        private bool _isPickPhase;
        private bool _playersHaveSpawned;

        /// <summary>The game's rounds start and end the pick phase.</summary>
        public void SetPickPhase(bool isPickPhase) => _isPickPhase = isPickPhase;

        private void Update()
        {
            UpdateTargets();
            Transform camera = MainCam.instance.cam.transform;
            camera.position = new Vector3(_targetPosition.x, _targetPosition.y, camera.position.z);
            MainCam.instance.cam.orthographicSize = _targetSize;
        }

        // Not inlined, so that a patch of it always runs.
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdateTargets()
        {
            _playersHaveSpawned = PlayerManager.instance.players.Count > 0;
            Player[] living = PlayerManager.instance.players.Where(p => !p.data.dead).ToArray();
            if (living.Length > 0)
            {
                _targetPosition = new Vector2(living.Average(p => p.transform.position.x), living.Average(p => p.transform.position.y));
            }
            CustomMap map = MapManager.instance.GetCurrentCustomMap();
            if (map != null)
            {
                _targetSize = map.Settings.ViewportHeight / PixelsPerUnit * 0.5f;
            }
        }
    }
}
