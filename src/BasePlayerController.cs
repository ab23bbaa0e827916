/*
 * Player controller that turns keyboard and touch input into pawn movement and attacks, and tracks
 * a combo count of hits landed on AI. Each Tick rebuilds screen-relative touch zones (left half
 * for a virtual analog stick, lower right area for attack taps), passes axis and analog input
 * through MovePawn's dead zone, handles debug keys, then ages the combo. Hits on AI raise the
 * count and report a combo level to the achievement manager; being hit or idling past the
 * configured ignore time resets it. A swipe matcher compares normalized touch paths against four
 * 20-point template shapes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BasePlayerController : PlayerController
{
    /// <summary>
    /// Number of points in every template path, and the most samples compared per stroke.
    /// </summary>
    private const int PatternCount = 20;

    /// <summary>
    /// Left-half screen area where a new touch starts the analog stick; rebuilt every Tick from the
    /// current screen size.
    /// </summary>
    private Boundary[] _analogBoundaries;

    private Vector2 _firstMousePosition;

    /// <summary>
    /// Start point of the most recent analog touch; one value is shared by all fingers, so a second
    /// analog touch replaces the first one's origin.
    /// </summary>
    private Vector2 _firstTouchPosition;

    private bool _isAnalogMouseDown;

    private bool _isGestureMouseDown;

    private Vector2 _lastMousePosition;

    /// <summary>
    /// Right half of the screen, below 80% of its height, where new touches trigger attacks;
    /// rebuilt every Tick.
    /// </summary>
    private Boundary[] _patternDetectionBoundaries;

    /// <summary>
    /// Kept so its state-change handler can be unsubscribed when another pawn is possessed.
    /// </summary>
    private StateMachine _pawnAnimationStateMachine;

    private readonly List<Vector2> _mouseInfo = new List<Vector2>();

    /// <summary>
    /// Template paths keyed by shape, each PatternCount points inside a unit square, filled in the
    /// constructor.
    /// </summary>
    private readonly Dictionary<TouchPatternType, Vector2[]> _patterns = new Dictionary<TouchPatternType, Vector2[]>();

    /// <summary>
    /// Finger ids currently acting as the analog stick; key and value are the same id.
    /// </summary>
    private readonly Dictionary<int, int> _touchAnalogs = new Dictionary<int, int>();

    /// <summary>
    /// Moved samples per finger, held from a Began inside the attack zone until Ended or Canceled.
    /// </summary>
    private readonly Dictionary<int, List<UnityEngine.Touch>> _touchInfo =
        new Dictionary<int, List<UnityEngine.Touch>>();

    /// <summary>
    /// MovePawn drops a force only when both its absolute x and y are below this value.
    /// </summary>
    private float _forceThreshold;

    private float _comboCancelForceThreshold;

    /// <summary>
    /// Seconds since the last hit on AI; advances only while _attackCount is above zero.
    /// </summary>
    private float _comboTimer;

    /// <summary>
    /// Hits landed on AI since the last reset.
    /// </summary>
    private int _attackCount;

    private int _lastComboCount = int.MaxValue;

    public BasePlayerController()
    {
        _forceThreshold = 0.07f;
        _comboCancelForceThreshold = 0.8f;
        CameraManagerClass = "BaseCameraManager";

        #region Pattern Creation

        var horizantalPattern = new Vector2[PatternCount];

        for (var i = 0; i < PatternCount; i++)
        {
            // x runs from 0 to 0.95 in steps of 0.05 while y stays 0.
            horizantalPattern[i] = new Vector2(i / 20f, 0);
        }

        _patterns.Add(TouchPatternType.Horizantal, horizantalPattern);

        var verticalPattern = new Vector2[PatternCount];

        for (var i = 0; i < PatternCount; i++)
        {
            verticalPattern[i] = new Vector2(0, i / 20f);
        }

        _patterns.Add(TouchPatternType.Vertical, verticalPattern);

        var upCurvePattern = new Vector2[PatternCount];

        for (var i = 0; i < PatternCount; i++)
        {
            // y climbs by 0.1 per step to 0.9 at i = 9, then falls from 1.0 at i = 10 to 0.1 at i
            // = 19, giving an arch.
            upCurvePattern[i] = new Vector2(i / 20f, i < 10 ? ((i / 20f) * 2) : ((PatternCount - i) / 10f));
        }

        _patterns.Add(TouchPatternType.UpCurve, upCurvePattern);

        var downCurvePattern = new Vector2[PatternCount];

        for (var i = 0; i < PatternCount; i++)
        {
            // Mirror of the up curve: one minus the same y, so it dips to 0 at i = 10.
            downCurvePattern[i] = new Vector2(i / 20f, 1 - (i < 10 ? ((i / 20f) * 2) : ((PatternCount - i) / 10f)));
        }

        _patterns.Add(TouchPatternType.DownCurve, downCurvePattern);

        #endregion
    }

    /// <summary>
    /// True on the last hit of each combo cycle: with AttackCount 3, counts 2, 5, 8 and so on
    /// return true.
    /// </summary>
    public bool IsMultipleDamageByCombo()
    {
        var attackCount = Pawn.Cast<PlayerPawn>().CharacterInfo.ComboConfig.AttackCount;

        if (_attackCount > 0 && _attackCount % attackCount == (attackCount - 1))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Level is _attackCount / AttackCount + 1, capped at ComboScoreMultiplerMaxCount, or null with
    /// no pawn or no hits. With AttackCount 4 and cap 3: 3 hits give 1, 4 give 2, 12 give 3 (capped
    /// from 4).
    /// </summary>
    public int? GetComboScoreMultiplier()
    {
        if (Pawn == null)
        {
            return null;
        }

        if (_attackCount == 0)
        {
            return null;
        }

        var comboIndex = _attackCount / Pawn.Cast<PlayerPawn>().CharacterInfo.ComboConfig.AttackCount + 1;

        return comboIndex > Pawn.Cast<PlayerPawn>().CharacterInfo.ComboConfig.ComboScoreMultiplerMaxCount
            ? Pawn.Cast<PlayerPawn>().CharacterInfo.ComboConfig.ComboScoreMultiplerMaxCount
            : comboIndex;
    }

    /// <summary>
    /// Being hit ends the combo at once.
    /// </summary>
    public void OnPlayerAttacked(DamageInfo damageInfo)
    {
        _attackCount = 0;
        _comboTimer = 0;
    }

    /// <summary>
    /// Each hit grows the count, reports the new level minus two to the achievement manager, and
    /// restarts the ignore timer so the combo stays alive.
    /// </summary>
    public void OnAttackedOnAi(BasePawn pawn, DamageInfo damageInfo)
    {
        _attackCount += 1;

        var comboScoreMultiplier = GetComboScoreMultiplier();

        if (comboScoreMultiplier != null)
        {
            ((BaseGameInfo) GameInfo).GameAchievementManager.ComboCountChanged(comboScoreMultiplier.Value - 2);
        }

        _comboTimer = 0;
    }

    /// <summary>
    /// Moves the state-change subscription from the previous pawn's animation state machine to the
    /// new pawn's; First throws if the new pawn has no machine named AnimationStateMachine.
    /// </summary>
    public override void PawnPossed(Pawn pawn)
    {
        base.PawnPossed(pawn);

        if (_pawnAnimationStateMachine != null)
        {
            _pawnAnimationStateMachine.StateChanged -= PawnAnimationStateMachineOnStateChanged;
        }

        if (pawn != null)
        {
            _pawnAnimationStateMachine = pawn.StateMachines.First(machine => machine.Name == "AnimationStateMachine");
            _pawnAnimationStateMachine.StateChanged += PawnAnimationStateMachineOnStateChanged;
        }
    }

    protected override void BeginPlay()
    {
        base.BeginPlay();
    }

    protected override void Tick()
    {
        base.Tick();

        // Everything below assumes a possessed pawn.
        if (Pawn == null)
        {
            return;
        }

        // Both zones must be set before the touch passes below, which read them; rebuilding from
        // Screen each frame keeps them matched to the current resolution.
        _patternDetectionBoundaries = new[]
        {
            new Boundary
            {
                Bottom = 0,
                Right = Screen.width,
                Left = Screen.width/2,
                Top = Screen.height*0.8f
            }
        };


        _analogBoundaries = new[]
        {
            new Boundary
            {
                Bottom = 0,
                Right = Screen.width/2,
                Left = 0,
                Top = Screen.height
            }
        };

        var xForcve = Input.GetAxis("Horizontal");
        var yForce = Input.GetAxis("Vertical");

        // Each axis is reduced to -1, 0 or 1, so any nonzero axis input gives full-strength
        // movement.
        MovePawn(new Vector3(Mathf.Abs(xForcve) > 0 ? (xForcve > 0 ? 1 : -1) : 0,
            (Mathf.Abs(yForce) > 0 ? (yForce > 0 ? 1 : -1) : 0)));

        if (Input.GetKeyUp(KeyCode.H))
        {
            // H deals 5 damage to the player's own pawn.
            Pawn.ApplyDamage(new DamageInfo
            {
                Amount = 5,
                CauseBy = this,
                CauseWith = this
            });
        }

        if (Input.GetKeyUp(KeyCode.E))
        {
            // E may use the weapon when it is ready; X limits the pick to unarmed attacks.
            AttackTriggered(AttackPickPolicy.All);
        }

        if (Input.GetKeyUp(KeyCode.X))
        {
            AttackTriggered(AttackPickPolicy.NoneWeapon);
        }

        // P and K act only while the debug god-mode flag is on: P starts the power action, K deals
        // each existing AI pawn damage equal to its current health.
        if (Input.GetKeyUp(KeyCode.P) && InfoResolver.ThugInfo.Debug.GodMode)
        {
            ((BaseGameInfo) GameInfo).TriggerPowerAction();
        }

        if (Input.GetKeyUp(KeyCode.K) && InfoResolver.ThugInfo.Debug.GodMode)
        {
            foreach (var aiController in GameInfo.AiControllers.Where(controller => controller.Pawn != null))
            {
                aiController.Pawn.ApplyDamage(new DamageInfo
                {
                    Amount = aiController.Pawn.Health,
                    CauseBy = this,
                    CauseWith = Pawn
                });
            }
        }

        // Taps and analog input are read after the zones are rebuilt; combo aging runs last.
        RefreshSingleTouchDetection();
        RefreshAnalogDetection();

        CalculateCombo();
    }

    private void CalculateCombo()
    {
        if (Pawn == null)
        {
            return;
        }

        if (_attackCount > 0)
        {
            _comboTimer += Time.deltaTime;

            // With an ignore time of 2 seconds at 60 fps, about 120 frames with no hit taken or
            // landed reset the count to zero.
            if (_comboTimer >= Pawn.Cast<PlayerPawn>().CharacterInfo.ComboConfig.ComboIgnoreTime)
            {
                _comboTimer = 0;
                _attackCount = 0;
            }
        }
    }

    private void PawnAnimationStateMachineOnStateChanged(object sender, StateChangedEventArgs e)
    {
    }

    /// <summary>
    /// Three passes over the same touches: register fingers that begin in the analog zone, push the
    /// pawn by each registered finger's offset while it moves or rests, then forget fingers that
    /// end or cancel. A finger that begins and ends in one frame is added and removed without
    /// moving the pawn.
    /// </summary>
    private void RefreshAnalogDetection()
    {
        //Adding Touch
        for (var i = 0; i < Input.touchCount; i++)
        {
            var touch = Input.GetTouch(i);

            if (touch.phase != TouchPhase.Began) continue;

            if (!_analogBoundaries.Any(boundary => boundary.IsInBoundary(touch.position)))
            {
                continue;
            }

            _firstTouchPosition = touch.position;

            _touchAnalogs[touch.fingerId] = touch.fingerId;
        }

        //Resolving info
        for (var i = 0; i < Input.touchCount; i++)
        {
            var touch = Input.GetTouch(i);

            if (touch.phase != TouchPhase.Moved && touch.phase != TouchPhase.Stationary) continue;

            if (!_touchAnalogs.ContainsKey(touch.fingerId))
            {
                continue;
            }

            // The offset is taken from _firstTouchPosition, the last registered start, not from
            // this finger's own start.
            MovePawn(
                NormalizeAnalogDirection(touch.position - _firstTouchPosition));
        }

        //Removing Touch
        for (var i = 0; i < Input.touchCount; i++)
        {
            var touch = Input.GetTouch(i);

            if (touch.phase != TouchPhase.Canceled && touch.phase != TouchPhase.Ended) continue;

            if (_touchAnalogs.ContainsKey(touch.fingerId))
            {
                _touchAnalogs.Remove(touch.fingerId);
            }
        }
    }

    /// <summary>
    /// Scales a pixel offset to screen fractions, x times 4 and y times 2: on a 1000x500 screen a
    /// drag of (125, 50) gives (0.5, 0.2). With the 0.07 threshold, drags under 17.5 px on both
    /// axes there are ignored.
    /// </summary>
    private Vector3 NormalizeAnalogDirection(Vector3 forceDirection)
    {
        return new Vector3((forceDirection.x / Screen.width) * 4, (forceDirection.y / Screen.height) * 2);
    }

    private void MovePawn(Vector3 forceDirection)
    {
        if (forceDirection.sqrMagnitude == 0)
        {
            return;
        }

        // The dead zone drops the force only when both axes are small, so one strong axis carries
        // a weak one through.
        if (Mathf.Abs(forceDirection.x) < _forceThreshold && Mathf.Abs(forceDirection.y) < _forceThreshold)
        {
            return;
        }

        Pawn.AddForce(forceDirection);
    }

    /// <summary>
    /// Each new touch in the attack zone triggers one attack: above half the zone's top (40% of
    /// screen height) only unarmed attacks are picked, below it the weapon may be used.
    /// </summary>
    private void RefreshSingleTouchDetection()
    {
        for (var i = 0; i < Input.touchCount; i++)
        {
            var touch = Input.GetTouch(i);

            if (touch.phase != TouchPhase.Began) continue;

            if (!_patternDetectionBoundaries.Any(boundary => boundary.IsInBoundary(touch.position)))
            {
                continue;
            }

            AttackTriggered(touch.position.y > _patternDetectionBoundaries[0].Top/2 ? AttackPickPolicy.NoneWeapon : AttackPickPolicy.All);
        }
    }

    /// <summary>
    /// Records each stroke that starts in the attack zone as its Moved positions and hands them to
    /// the matcher when the finger ends; a canceled stroke is dropped unmatched. A stroke with no
    /// Moved samples reaches CalculateInputStream empty and returns there.
    /// </summary>
    private void RefreshPatternDetection()
    {
        //Adding Touch
        for (var i = 0; i < Input.touchCount; i++)
        {
            var touch = Input.GetTouch(i);

            if (touch.phase != TouchPhase.Began) continue;

            if (!_patternDetectionBoundaries.Any(boundary => boundary.IsInBoundary(touch.position)))
            {
                continue;
            }

            _touchInfo[touch.fingerId] = new List<UnityEngine.Touch>();
        }

        //Resolving info
        for (var i = 0; i < Input.touchCount; i++)
        {
            var touch = Input.GetTouch(i);

            if (touch.phase != TouchPhase.Moved) continue;

            if (_touchInfo.ContainsKey(touch.fingerId))
            {
                _touchInfo[touch.fingerId].Add(touch);
            }
        }

        //Removing Touch
        for (var i = 0; i < Input.touchCount; i++)
        {
            var touch = Input.GetTouch(i);

            if (touch.phase != TouchPhase.Ended) continue;

            if (_touchInfo.ContainsKey(touch.fingerId))
            {
                TouchInfoResolved(_touchInfo[touch.fingerId]);
                _touchInfo.Remove(touch.fingerId);
            }
        }

        //In case Touch is cancelled
        for (var i = 0; i < Input.touchCount; i++)
        {
            var touch = Input.GetTouch(i);

            if (touch.phase != TouchPhase.Canceled) continue;

            _touchInfo.Remove(touch.fingerId);
        }
    }

    private void TouchInfoResolved(List<UnityEngine.Touch> touches)
    {
        CalculateInputStream(touches.Select(touch => touch.position).ToArray());
    }

    /// <summary>
    /// Normalizes the stroke into its squared bounding box, sums per-axis absolute gaps to each
    /// template both forward and reversed, and reports the shape with the smallest squared sum; on
    /// a tie the forward match wins.
    /// </summary>
    private void CalculateInputStream(Vector2[] vectors)
    {
        if (vectors.Length == 0)
        {
            return;
        }

        var boundary = CalculateBoundary(vectors);

        var differenceToPatters = new Dictionary<TouchPatternType, Vector2>();
        var patternReversedDifferenceToPatters = new Dictionary<TouchPatternType, Vector2>();

        foreach (var touchPattern in _patterns)
        {
            var difference = new Vector2(0, 0);
            var patternReversedDifference = new Vector2(0, 0);

            // Resamples so min(20, n) pairs are compared: with 5 touch points, pattern indices 0,
            // 4, 8, 12, 16 are used; with 40 points, every second point is matched to pattern
            // indices 0 to 19.
            for (var i = 0; i < Mathf.Min(PatternCount, vectors.Length); i++)
            {
                int patternIndex;
                int vectorIndex;

                if (PatternCount > vectors.Length)
                {
                    patternIndex = i*PatternCount/vectors.Length;
                    vectorIndex = i;
                }
                else
                {
                    patternIndex = i;
                    vectorIndex = i*vectors.Length/PatternCount;
                }

                var normalizedVector = Normalize(vectors[vectorIndex], boundary);

                difference.x += Mathf.Abs(normalizedVector.x - touchPattern.Value[patternIndex].x);
                difference.y += Mathf.Abs(normalizedVector.y - touchPattern.Value[patternIndex].y);

                // The reversed index walks the template backward, matching strokes drawn in the
                // opposite direction.
                patternReversedDifference.x += Mathf.Abs(normalizedVector.x - touchPattern.Value[(PatternCount - 1) - patternIndex].x);
                patternReversedDifference.y += Mathf.Abs(normalizedVector.y - touchPattern.Value[(PatternCount - 1) - patternIndex].y);
            }

            differenceToPatters.Add(touchPattern.Key, difference);
            patternReversedDifferenceToPatters.Add(touchPattern.Key, patternReversedDifference);
        }

        var minimumDifference = float.MaxValue;
        TouchPatternType pattern = TouchPatternType.Horizantal;

        foreach (var differenceToPatter in differenceToPatters)
        {
            var magnitude = differenceToPatter.Value.sqrMagnitude;
            if (magnitude < minimumDifference)
            {
                minimumDifference = magnitude;
                pattern = differenceToPatter.Key;
            }
        }

        var minimumDifferenceReversed = float.MaxValue;
        TouchPatternType patternReversed = TouchPatternType.Horizantal;

        foreach (var differenceToPatter in patternReversedDifferenceToPatters)
        {
            var magnitude = differenceToPatter.Value.sqrMagnitude;
            if (magnitude < minimumDifferenceReversed)
            {
                minimumDifferenceReversed = magnitude;
                patternReversed = differenceToPatter.Key;
            }
        }

        if (minimumDifferenceReversed < minimumDifference)
        {
            PatternDetected(patternReversed, true);
        }
        else
        {
            PatternDetected(pattern, false);
        }
    }

    private void PatternDetected(TouchPatternType patternType, bool reverse)
    {
    }

    /// <summary>
    /// Notifies the tutorial manager if present, then performs one attack picked at random from the
    /// candidates; with no candidates nothing happens.
    /// </summary>
    private void AttackTriggered(AttackPickPolicy attackPickPolicy)
    {
        if (GameInfo.ControlTutorialManager != null)
        {
            GameInfo.ControlTutorialManager.OnPlayerAttacked();
        }

        var calculatedPossibleAttacks = CalculatePossibleAttacks(attackPickPolicy);
        var rnd = new System.Random();

        if (calculatedPossibleAttacks.Length > 0)
        {
            ApplyAttackInfo(calculatedPossibleAttacks[rnd.Next(calculatedPossibleAttacks.Length)]);
        }
    }

    private void ApplyAttackInfo(AttackPick attackPick)
    {
        // Weapon picks fire by trigger index, which CalculatePossibleAttacks leaves at its default
        // of 0.
        if (attackPick.IsWeapon)
        {
            ((BasePawn) Pawn).TriggerWeapon(attackPick.WeaponTriggerIndex);
        }
        else
        {
            ((BasePawn) Pawn).Attack(attackPick.AttackInfo);
        }
    }

    public class AttackPick
    {
        public bool IsWeapon { get; set; }

        public Info.AttackInfo AttackInfo { get; set; }

        public int WeaponTriggerIndex { get; set; }
    }

    /// <summary>
    /// Returns either a single weapon pick, when the policy allows weapons and the active
    /// inventory's PlayerWeapon reports IsReady, or one pick per attack info of the character. A
    /// stick weapon in the middle of detach or attach forces the unarmed path.
    /// </summary>
    private AttackPick[] CalculatePossibleAttacks(AttackPickPolicy attackPickPolicy = AttackPickPolicy.All)
    {
        if (Pawn != null)
        {
            var stickWeapon = Pawn.InventoryManager.ActiveInventory as StickWeapon;

            if (stickWeapon != null && stickWeapon.DetachAttachStarted)
            {
                attackPickPolicy = AttackPickPolicy.NoneWeapon;
            }
        }

        var possibleAttacks = new List<AttackPick>();

        if (attackPickPolicy == AttackPickPolicy.All && attackPickPolicy == AttackPickPolicy.All && Pawn != null &&
            Pawn.InventoryManager.ActiveInventory != null && Pawn.InventoryManager.ActiveInventory.Cast<PlayerWeapon>().IsReady)
        {
            possibleAttacks.Add(new AttackPick
            {
                IsWeapon = true,
            });
        }
        else
        {
            possibleAttacks.AddRange(((BasePawn) Pawn).CharacterInfo.AttackInfos.Select(info => new AttackPick
                            {
                                IsWeapon = false,
                                AttackInfo = info
                            }));
        }

        return possibleAttacks.ToArray();
    }

    private enum AttackPickPolicy
    {
        All,
        NoneWeapon,
    }

    private Vector2 Normalize(Vector2 value, Boundary boundary)
    {
        // Maps a point to fractions of the boundary: left edge 0, right 1, bottom 0, top 1.
        return new Vector2
        {
            x = (value.x - boundary.Left)/(boundary.Right - boundary.Left),
            y = (value.y - boundary.Bottom)/(boundary.Top - boundary.Bottom)
        };
    }

    /// <summary>
    /// Bounding box of the points, widened along the shorter side into a square anchored at left
    /// and bottom, so both axes scale by the same size and the stroke keeps its shape. Points
    /// spanning x 100 to 300 and y 50 to 100 raise Top from 100 to 250.
    /// </summary>
    private Boundary CalculateBoundary(IEnumerable<Vector2> touches)
    {
        var boundary = new Boundary
        {
            Left = float.MaxValue,
            Right = float.MinValue,
            Top = float.MinValue,
            Bottom = float.MaxValue
        };

        foreach (var touch in touches)
        {
            if (touch.x < boundary.Left)
            {
                boundary.Left = touch.x;
            }

            if (touch.x > boundary.Right)
            {
                boundary.Right = touch.x;
            }

            if (touch.y < boundary.Bottom)
            {
                boundary.Bottom = touch.y;
            }

            if (touch.y > boundary.Top)
            {
                boundary.Top = touch.y;
            }
        }

        var heightSize = Mathf.Abs(boundary.Top - boundary.Bottom);
        var witdhSize = Mathf.Abs(boundary.Left - boundary.Right);

        if (witdhSize > heightSize)
        {
            boundary.Top += witdhSize - heightSize;
        }
        else if (witdhSize < heightSize)
        {
            boundary.Right += heightSize - witdhSize;
        }

        return boundary;
    }

    /// <summary>
    /// Unity lifecycle hooks forward to BeginPlay, InternalTick and EndPlay.
    /// </summary>
    private void Start()
    {
        BeginPlay();
    }

    private void Update()
    {
        InternalTick();
    }

    private void OnDestroy()
    {
        EndPlay();
    }
}
