/*
 * Drives the camera after every local human player has died on a map larger than one screen. Apply
 * is handed the camera's intended position and orthographic half-height each frame, and overwrites
 * them only when spectating or when bots must be left out of the framing. Update reads keyboard,
 * mouse and controller input to switch the followed player, zoom and pan, and changes the fields
 * that the next Apply reads. Sizes throughout are half-heights in world units, and ClampCenter
 * keeps every view inside a map centred on the origin. The static Instance and the IsActive and
 * FollowTarget properties are what the hint bar reads.
 */
using System.Collections.Generic;
using System.Linq;
using Photon.Pun;
using UnityEngine;

namespace SpectatePlus
{
    /// <summary>
    /// While the human players are all dead (and the arena is larger than the screen),
    /// zooms and pans <see cref="MainCam"/> over the whole map, or follows
    /// one player at a time.
    /// </summary>
    public class SpectateController : MonoBehaviour
    {
        /// <summary>
        /// Limits zooming in to half the normal view height, for both the overview size and the
        /// follow multiplier.
        /// </summary>
        private const float MinZoomFraction = 0.5f;
        /// <summary>
        /// The full-map view must be more than 2% taller than the normal view before spectating
        /// starts, so maps that only just overflow the screen are left alone.
        /// </summary>
        private const float LargeMapThreshold = 1.02f;

        /// <summary>
        /// Set in Awake, so the most recently awakened controller is the one the hint bar reads.
        /// </summary>
        internal static SpectateController Instance { get; private set; }
        internal bool IsActive => _active;
        internal Player FollowTarget => _followTarget;

        private bool _active;
        private Player _followTarget;
        private float _overviewSize;
        private Vector2 _overviewCenter;
        /// <summary>
        /// Follow zoom as a multiple of the normal half-height; it is reset from FollowZoom on
        /// activation and by the overview key.
        /// </summary>
        private float _followMultiplier;
        private Vector2 _mapSize;
        /// <summary>
        /// Half-height that shows the whole map at the current aspect ratio.
        /// </summary>
        private float _fullSize;
        private float _normalSize;
        private float _aspect = 16f / 9f;
        /// <summary>
        /// Remembers the last map size logged as fitting on screen, so that message is written once
        /// per map size rather than every frame.
        /// </summary>
        private Vector2 _lastLoggedMapSize;

        private void Awake()
        {
            Instance = this;
        }

        /// <summary>
        /// Leaves the overview fields as they are, because activation resets them anyway.
        /// </summary>
        internal void Deactivate()
        {
            if (!_active) return;
            _active = false;
            _followTarget = null;
        }

        /// <summary>
        /// The ref arguments are left untouched on every path that returns before writing them, so
        /// the caller's own camera target stays in effect.
        /// </summary>
        internal void Apply(ref Vector2 targetPosition, ref float targetSize, Vector2 mapSize, float viewportHeight)
        {
            List<Player> humans = PlayerManager.instance.players.Where(PlayerUtil.IsLocalHuman).ToList();
            if (humans.Count == 0)
            {
                Deactivate();
                return;
            }

            // Falls back to 16:9 when the main camera isn't available yet.
            _aspect = MainCam.instance != null && MainCam.instance.cam != null ? MainCam.instance.cam.aspect : 16f / 9f;
            _mapSize = mapSize;
            _normalSize = viewportHeight * 0.5f;
            // Example: a 60×30 map at 16:9 gives max(30, 33.75) × 0.5 = 16.875.
            _fullSize = Mathf.Max(mapSize.y, mapSize.x / _aspect) * 0.5f;

            List<Player> alive = humans.Where(p => !p.data.dead).ToList();
            if (alive.Count > 0)
            {
                // A local human is still alive: no spectating.
                Deactivate();
                // With IgnoreBotsCamera on and a bot owned by this client, the framing is rebuilt
                // from the living local humans alone.
                if (SpectatePlus.IgnoreBotsCamera.Value &&
                    PlayerManager.instance.players.Any(p => PlayerUtil.IsMine(p) && PlayerUtil.IsBot(p)))
                    FollowHumans(alive, viewportHeight, ref targetPosition, ref targetSize);
                return;
            }

            // Example: a view height of 30 gives a normal size of 15 and a threshold of 15.3, so a
            // full-map size of 16.875 turns spectating on.
            if (_fullSize <= _normalSize * LargeMapThreshold)
            {
                if (_lastLoggedMapSize != mapSize)
                {
                    _lastLoggedMapSize = mapSize;
                    SpectatePlus.Log.LogInfo($"Map fits on screen (map {mapSize}, view height {viewportHeight}); not needed here.");
                }
                Deactivate();
                return;
            }

            // On the first spectating frame the view starts as a full-map overview centred on the
            // origin, with no follow target.
            if (!_active)
            {
                _active = true;
                _followTarget = null;
                ResetOverview();
                _followMultiplier = SpectatePlus.FollowZoom.Value;
                SpectatePlus.Log.LogInfo($"Spectating: map {mapSize}, normal size {_normalSize:0.0}, full-map size {_fullSize:0.0}, {LivingPlayers().Count} players to follow.");
            }

            // A dead target is no longer in the living list, so NextLiving moves to the next
            // higher playerID, wrapping to the first.
            if (_followTarget != null && !PlayerUtil.IsAlive(_followTarget))
                _followTarget = NextLiving(_followTarget, 1);

            if (_followTarget != null)
            {
                // Example: normal 15 × multiplier 1.2 = 18, then clamped between 7.5 and the
                // full-map size.
                float size = Mathf.Clamp(_normalSize * _followMultiplier, MinSize, _fullSize);
                targetSize = size;
                targetPosition = ClampCenter(_followTarget.transform.position, size);
            }
            else
            {
                // Reclamped every frame because the map size and aspect can change while in
                // overview.
                _overviewSize = Mathf.Clamp(_overviewSize, MinSize, _fullSize);
                _overviewCenter = ClampCenter(_overviewCenter, _overviewSize);
                targetSize = _overviewSize;
                targetPosition = _overviewCenter;
            }
        }

        private float MinSize => _normalSize * MinZoomFraction;

        /// <summary>
        /// Each player contributes a viewport-sized box around their clamped position. The union of
        /// those boxes is fitted at the current aspect. Example: two players 20 apart horizontally,
        /// view height 30 at 16:9, give a union of 73.3×30 and a half-height of max(30, 41.25) ×
        /// 0.5 = 20.6.
        /// </summary>
        private void FollowHumans(List<Player> players, float viewportHeight, ref Vector2 targetPosition, ref float targetSize)
        {
            Vector2 viewPx = new Vector2(viewportHeight * _aspect, viewportHeight);
            Bounds? bounds = null;
            foreach (Player p in players)
            {
                Vector2 clamped = ClampCenter(p.transform.position, viewportHeight * 0.5f);
                Bounds b = new Bounds(clamped, viewPx);
                if (bounds.HasValue)
                {
                    Bounds encapsulated = bounds.Value;
                    encapsulated.Encapsulate(b);
                    bounds = encapsulated;
                }
                else
                {
                    bounds = b;
                }
            }
            // Leaves the targets unchanged when the list is empty.
            if (!bounds.HasValue) return;
            float size = Mathf.Max(bounds.Value.size.y, bounds.Value.size.x / _aspect);
            targetSize = size * 0.5f;
            targetPosition = ClampCenter(bounds.Value.center, targetSize);
        }

        private void ResetOverview()
        {
            _overviewSize = _fullSize;
            _overviewCenter = Vector2.zero;
        }

        private void Update()
        {
            // The frame's spectate input is skipped whenever the rebind handler reports true.
            if (SettingsMenu.HandleRebind()) return;
            if (!_active || GameManager.lockInput || DevConsole.isTyping) return;
            float unscaledDt = Time.unscaledDeltaTime;

            InControl.InputDevice controller = SpectatePlus.ControllerSupport.Value ? InControl.InputManager.ActiveDevice : null;

            // The chain is else-if, so at most one of next, previous or overview acts per frame,
            // in that priority.
            if (Input.GetKeyDown(SpectatePlus.FollowNextKey.Value) || (controller != null && controller.DPadRight.WasPressed))
            {
                _followTarget = NextLiving(_followTarget, 1);
            }
            else if (Input.GetKeyDown(SpectatePlus.FollowPrevKey.Value) || (controller != null && controller.DPadLeft.WasPressed))
            {
                _followTarget = NextLiving(_followTarget, -1);
            }
            else if (Input.GetKeyDown(SpectatePlus.OverviewKey.Value) || (controller != null && controller.DPadDown.WasPressed))
            {
                _followTarget = null;
                ResetOverview();
                _followMultiplier = SpectatePlus.FollowZoom.Value;
            }

            float steps = 0f;
            if (SpectatePlus.ScrollZoomEnabled.Value && Application.isFocused && MouseInsideWindow())
                steps += Input.mouseScrollDelta.y;
            if (controller != null)
            {
                // Holding a bumper adds six zoom steps per second, independent of time scale.
                if (controller.RightBumper.IsPressed) steps += 6f * unscaledDt;
                if (controller.LeftBumper.IsPressed) steps -= 6f * unscaledDt;
            }
            if (Mathf.Abs(steps) > 0.0001f)
                ApplyZoom(steps);

            if (_followTarget == null)
            {
                Vector2 pan = Vector2.zero;
                if (SpectatePlus.EdgePanEnabled.Value && Application.isFocused && MouseInsideWindow())
                    pan += EdgePanDirection();
                if (controller != null)
                    pan += controller.RightStick.Vector;
                if (pan.sqrMagnitude > 0.0001f)
                {
                    // Caps the combined edge-pan and stick input at length 1, so using both at
                    // once is not faster.
                    pan = Vector2.ClampMagnitude(pan, 1f);
                    // Speed is scaled by the overview size, so a pan crosses the same fraction of
                    // the view at any zoom.
                    _overviewCenter += pan * (SpectatePlus.EdgePanSpeed.Value * _overviewSize * unscaledDt);
                    _overviewCenter = ClampCenter(_overviewCenter, _overviewSize);
                }
            }
        }

        private void ApplyZoom(float steps)
        {
            // Positive steps (scrolling up) shrink the size and zoom in. Example: one notch at
            // speed 1 gives 0.88, so a size of 20 becomes 17.6.
            float factor = Mathf.Pow(0.88f, steps * SpectatePlus.ScrollZoomSpeed.Value);

            if (_followTarget != null)
            {
                // In follow mode only the multiplier changes, bounded so the follow view ranges
                // from half the normal view up to the full map.
                float maxMultiplier = _fullSize / _normalSize;
                _followMultiplier = Mathf.Clamp(_followMultiplier * factor, MinZoomFraction, maxMultiplier);
                return;
            }

            float oldSize = _overviewSize;
            float newSize = Mathf.Clamp(oldSize * factor, MinSize, _fullSize);
            // At a zoom limit nothing moves, so the cursor anchoring can't drift the centre.
            if (Mathf.Approximately(oldSize, newSize)) return;

            if (MouseInsideWindow())
            {
                // Keep the world point under the cursor in place while zooming.
                Vector2 pointer = new Vector2(
                    Input.mousePosition.x / Screen.width - 0.5f,
                    Input.mousePosition.y / Screen.height - 0.5f);
                // Turns the cursor's position from screen centre into world offsets per unit of
                // half-height; horizontally that span is the half-height times the aspect.
                Vector2 offset = new Vector2(2f * _aspect * pointer.x, 2f * pointer.y);
                Vector2 worldPoint = _overviewCenter + offset * oldSize;
                // Example: cursor at the right edge at 16:9 gives offset.x 1.78. Zooming 20 → 17.6
                // moves the centre right by 1.78 × 2.4 ≈ 4.3, keeping the point under the cursor
                // fixed.
                _overviewCenter = worldPoint - offset * newSize;
            }

            _overviewSize = newSize;
            _overviewCenter = ClampCenter(_overviewCenter, _overviewSize);
        }

        private static Vector2 EdgePanDirection()
        {
            float w = Screen.width, h = Screen.height;
            // The margin is a fraction of the smaller screen side, never under 4 pixels.
            float marginPx = Mathf.Max(4f, SpectatePlus.EdgePanMargin.Value * Mathf.Min(w, h));
            Vector3 m = Input.mousePosition;
            return new Vector2(EdgeAxis(m.x, w, marginPx), EdgeAxis(m.y, h, marginPx));
        }

        /// <summary>
        /// Inside a margin the speed runs from 0.35 at its inner edge to 1 at the screen edge,
        /// negative on the low side. Example: margin 50, position 25 returns −0.675.
        /// </summary>
        private static float EdgeAxis(float pos, float length, float margin)
        {
            if (pos < margin) return -Mathf.Lerp(0.35f, 1f, 1f - pos / margin);
            if (pos > length - margin) return Mathf.Lerp(0.35f, 1f, (pos - (length - margin)) / margin);
            return 0f;
        }

        private static bool MouseInsideWindow()
        {
            Vector3 m = Input.mousePosition;
            // Inclusive bounds, so a cursor exactly on the window edge still counts as inside.
            return m.x >= 0f && m.y >= 0f && m.x <= Screen.width && m.y <= Screen.height;
        }

        /// <summary>
        /// Keeps a view of this half-height inside the map; an axis where the view is at least as
        /// wide as the map is centred on 0.
        /// </summary>
        private Vector2 ClampCenter(Vector2 center, float size)
        {
            Vector2 view = new Vector2(size * _aspect, size);
            Vector2 half = _mapSize * 0.5f;
            // The view is held as half extents, so the centre is limited to ±(half map − half
            // view). Example: a 60×30 map at size 10 and 16:9 allows x within ±12.2 and y within
            // ±5.
            float x = view.x >= half.x ? 0f : Mathf.Clamp(center.x, -half.x + view.x, half.x - view.x);
            float y = view.y >= half.y ? 0f : Mathf.Clamp(center.y, -half.y + view.y, half.y - view.y);
            return new Vector2(x, y);
        }

        /// <summary>
        /// Follow candidates are living players who are not local humans, ordered by playerID so
        /// cycling order is stable.
        /// </summary>
        private static List<Player> LivingPlayers()
        {
            return PlayerManager.instance.players
                .Where(p => PlayerUtil.IsAlive(p) && !PlayerUtil.IsLocalHuman(p))
                .OrderBy(p => p.playerID)
                .ToList();
        }

        private static Player NextLiving(Player current, int direction)
        {
            List<Player> living = LivingPlayers();
            if (living.Count == 0) return null;
            if (current == null)
                return direction > 0 ? living[0] : living[living.Count - 1];

            int idx = living.IndexOf(current);
            // A current player missing from the list is placed by playerID: the nearest higher one
            // going forward, the nearest lower one going back, wrapping at either end.
            if (idx < 0)
            {
                int id = current.playerID;
                return direction > 0
                    ? living.FirstOrDefault(p => p.playerID > id) ?? living[0]
                    : living.LastOrDefault(p => p.playerID < id) ?? living[living.Count - 1];
            }

            int count = living.Count;
            // The double modulo keeps negative steps in range. Example: index 0, direction −1,
            // count 3 gives 2.
            int next = ((idx + direction) % count + count) % count;
            return living[next];
        }

        /// <summary>Online player names come from the Photon owner's NickName; offline / bots use a neutral label.</summary>
        internal static string DisplayName(Player p)
        {
            // Numbers shown are playerID + 1.
            if (PlayerUtil.IsBot(p)) return $"Bot {p.playerID + 1}";
            string name = null;
            try
            {
                Photon.Realtime.Player owner = p.data.view.Owner;
                if (!PhotonNetwork.OfflineMode && owner != null && !string.IsNullOrEmpty(owner.NickName))
                {
                    name = owner.NickName;
                    // Local players sharing one machine get a numeric suffix.
                    int sameOwnerIndex = PlayerManager.instance.players
                        .Where(o => o != null && o.data != null && o.data.view != null && o.data.view.Owner == owner && !PlayerUtil.IsBot(o))
                        .OrderBy(o => o.playerID)
                        .ToList()
                        .IndexOf(p);
                    if (sameOwnerIndex > 0) name += $" ({sameOwnerIndex + 1})";
                }
            }
            catch
            {
                // Any exception while reading network data falls through to the generic "Player N"
                // label.
                name = null;
            }
            return string.IsNullOrEmpty(name) ? $"Player {p.playerID + 1}" : name;
        }
    }
}
