/*
 * Plays named clips through either a legacy Animation component or a FrameAnimation, and hands
 * back a promise for each clip. A clip that does not loop resolves its promise as Finished once it
 * stops playing; any clip resolves as Breaked when another clip replaces it. Each LateUpdate moves
 * the root bone's animated displacement onto the object itself and returns the bone to its
 * starting position. The same method turns child objects on or off from "_blank" marker transforms
 * whose x-scale is animated. Update records each marker's scale before the animation runs, and
 * LateUpdate compares it with the animated scale to decide whether the paired object is active.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using System;
using System.Diagnostics;
using System.Runtime;
using UnityEngine;

/// <summary>
/// Finished is set by Update when a clip that does not loop stops playing. Breaked is set by
/// PlayAnimation when a new clip replaces one that still has a pending promise.
/// </summary>
public enum AnimationFinishState {
    Finished,
    Breaked
}

public interface IAnimation {
    bool IsPlaying { get; }
    float Speed { get; set; }
    void CrossFade( string animationName, float fade );
    void PauseOnLastFrame( string animationName );
}

public class LegacyAnimation : IAnimation {
    private readonly Animation _animation;
    /// <summary>
    /// The getter returns the last value given to the setter. It starts at 0, whatever the clips'
    /// real speeds are.
    /// </summary>
    private          float     _speed;

    public LegacyAnimation( Animation animation ) {
        _animation = animation;
    }

    public bool IsPlaying => _animation.isPlaying;

    public float Speed {
        get { return _speed; }
        set {
            _speed = value;
            // Applies the speed to every clip state the component holds, not just the one playing.
            foreach ( AnimationState state in _animation ) {
                state.speed = value;
            }
        }
    }

    public void CrossFade( string animationName, float fade ) {
        // A zero fade uses Play, which switches at once; Update passes 0 to restart clips that
        // loop.
        if ( fade == 0 ) {
            _animation.Play( animationName );
        }
        else {
            _animation.CrossFade( animationName, fade );
        }
    }

    /// <summary>
    /// After Play, every state jumps to its end time and gets speed 0, so the clip holds its final
    /// pose.
    /// </summary>
    public void PauseOnLastFrame( string animationName ) {
        _animation.Play( animationName );
        foreach ( AnimationState state in _animation ) {
            state.time    = state.length;
            state.speed = 0;
        }
    }
}

public class AnimationHelper : MonoBehaviour {
    private IAnimation                                  _animation;
    /// <summary>
    /// The promise for the latest PlayAnimation call; it is null when nothing is pending.
    /// </summary>
    private Task.ComplitionDeferred<AnimationFinishState> _animationFinishDeferred;
    /// <summary>
    /// The root-bone displacement already added to this transform last frame; it is subtracted so
    /// that only the change since then is added.
    /// </summary>
    private Vector3                                     _animationOffset;
    /// <summary>
    /// The bone's local position captured in Start, treated as its rest pose.
    /// </summary>
    private Vector3                                     _baseBoneLocation;
    private Transform                                   _baseBoneTransform;
    private bool                                        _lastAnimationLoop;

    private string _rootBoneName;

    /// <summary>
    /// Marker transforms whose names end in "_blank", found in Start.
    /// </summary>
    private          Transform[]                   _swichTransform;
    /// <summary>
    /// Marker x-scales recorded in LateUpdate, after the animation has run.
    /// </summary>
    private readonly Dictionary<string, float>     _swichTransformLateMap = new Dictionary<string, float>();
    /// <summary>
    /// Marker x-scales recorded in Update, before the animation runs; LateUpdate compares against
    /// these.
    /// </summary>
    private readonly Dictionary<string, float>     _swichTransformSoonMap = new Dictionary<string, float>();
    /// <summary>
    /// Maps each marker name to the object whose name starts with the marker's base name followed
    /// by "|".
    /// </summary>
    private readonly Dictionary<string, Transform> _swichTransformMap     = new Dictionary<string, Transform>();

    /// <summary>
    /// The active state wanted for each paired object, applied to all of them every LateUpdate.
    /// </summary>
    private readonly Dictionary<Transform, bool> _animationPrefferedEnability = new Dictionary<Transform, bool>();
    private          bool                        _launched;
    private          float                       _timer;
    public string LastAnimationName {
        get;
        private set;
    }

    /// <summary>
    /// Looks first for an Animation on this object, then in its children, and wraps it. Failing
    /// that it uses a FrameAnimation from the same places. The value is cached only when it is not
    /// null, so if neither is found the search runs again on the next access.
    /// </summary>
    public IAnimation Animation {
        get {
            if ( _animation != null ) {
                return _animation;
            }

            Animation animation = GetComponent<Animation>();
            if ( animation == null ) {
                animation = GetComponentInChildren< Animation >();
            }

            if ( animation != null ) {
                return _animation = new LegacyAnimation( animation );
            }

            FrameAnimation frameAnimation = GetComponent< FrameAnimation >();
            if ( frameAnimation == null ) {
                frameAnimation = GetComponentInChildren< FrameAnimation >();
            }

            return _animation = frameAnimation;
        }
    }

    /// <summary>
    /// An empty or null name gives back an already rejected promise and leaves the current clip and
    /// its pending promise as they are. Any other name first resolves the previous pending promise
    /// as Breaked, then cross-fades over 0.1 s. A looping clip's promise is never resolved as
    /// Finished, because Update keeps restarting the clip; only a later PlayAnimation call resolves
    /// it.
    /// </summary>
    public Task.ComplitionPromise<AnimationFinishState> PlayAnimation( string animationName, bool loop ) {
        Task.ComplitionDeferred<AnimationFinishState> deferred = new Task.ComplitionDeferred<AnimationFinishState>();
        if ( string.IsNullOrEmpty( animationName ) ) {
            deferred.Reject();
            return deferred.Promise();
        }

        if ( _animationFinishDeferred != null ) {
            _animationFinishDeferred.Resolve( AnimationFinishState.Breaked );
        }

        _animationFinishDeferred = deferred;
        Animation.CrossFade( animationName, 0.1f );
        _lastAnimationLoop = loop;
        LastAnimationName  = animationName;

        return deferred.Promise();
    }

    public void ChangeAnimationsSpeed( float animationSpeed ) {
        Animation.Speed = animationSpeed;
    }

    private          Transform                   _secondaryRootBone;

    private          IAnimationTransformConstraintProvider _animationTransformConstraintProvider;
    private          BasePawn                    _basePawn;
    /// <summary>
    /// Reads the root bone name from a BasePawn, if there is one. For each "_blank" marker it finds
    /// the paired object, throwing if there is none, and sets the first preference from the
    /// marker's starting x-scale.
    /// </summary>
    private void Start() {
        _basePawn = GetComponent< BasePawn >();
        _animationTransformConstraintProvider = GetComponent< IAnimationTransformConstraintProvider >();
        if ( _basePawn != null ) {
            _rootBoneName = _basePawn.RootBoneName;
        }

        if ( !string.IsNullOrEmpty( _rootBoneName ) ) {
            _baseBoneTransform = transform.FindChildRecursive( _rootBoneName );
            _baseBoneLocation  = _baseBoneTransform.localPosition;
        }

        _secondaryRootBone = transform.FindChildRecursive( "b_Root" );

        _swichTransform = transform.FindChildsRecursive( new Regex( @"_blank$", RegexOptions.IgnoreCase ) );
        foreach ( Transform transform in _swichTransform ) {
            // Cuts the "_blank" suffix and adds "|". For example, "Hat_blank" makes the method
            // search for a descendant whose name starts with "Hat|".
            Transform relativeTransform = this.transform.FindChildStartWithRecursive(
                transform.name.Remove( transform.name.Length - "_blank".Length, "_blank".Length ) + "|" );
            if ( relativeTransform == null ) {
                if ( _basePawn != null ) {
                    throw new Exception( "Relative Switch Cannot be Found: " + transform.name + " " + _basePawn.CharacterInfo.Code );
                }

                throw new Exception( "Relative Switch Cannot be Found: " + transform.name );
            }

            _swichTransformMap[ transform.name ] = relativeTransform;

            _animationPrefferedEnability[ _swichTransformMap[ transform.name ] ] =
                Math.Abs( transform.localScale.x ) < 0.01;
        }
    }

    /// <summary>
    /// Moves the object by the root motion. Take a rest position of 0 and a previous offset of 0:
    /// if the bone is animated to z=1, the object moves +1, the offset becomes 1 and the bone goes
    /// back to 0. If the next frame animates the bone to z=1.5, the object moves 1.5 - 0 - 1 = 0.5.
    /// </summary>
    private void LateUpdate() {
        if ( !string.IsNullOrEmpty( _rootBoneName ) ) {
            transform.localPosition +=
                _baseBoneTransform.localPosition - _baseBoneLocation - _animationOffset;
            _animationOffset           =  _baseBoneTransform.localPosition                               - _baseBoneLocation;
            _baseBoneTransform.localPosition = _baseBoneLocation;
        }

        // Runs only once Update has recorded marker scales. The gap between the Update value and
        // this value is the change the animation made this frame.
        if ( _swichTransformSoonMap.Count != 0 ) {
            foreach ( Transform transform in _swichTransform ) {
                _swichTransformLateMap[ transform.name ] = transform.localScale.x;

                // A drop of more than 0.01 turns the object off, and a rise turns it on. For
                // example, 0.5 recorded in Update and 0.3 now gives false.
                if ( transform.localScale.x < _swichTransformSoonMap[ transform.name ] - 0.01f ) {
                    _animationPrefferedEnability[ _swichTransformMap[ transform.name ] ] = false;
                }
                else if ( transform.localScale.x > _swichTransformSoonMap[ transform.name ] + 0.01f ) {
                    _animationPrefferedEnability[ _swichTransformMap[ transform.name ] ] = true;
                }

 

                // A scale near 0 always means off, and above 0.99 always means on. These checks
                // run after the change test and so override it.
                if ( Math.Abs( transform.localScale.x ) < 0.01 && _swichTransformMap.ContainsKey( transform.name ) &&
                     _animationPrefferedEnability.ContainsKey( _swichTransformMap[ transform.name ] ) ) {
                    _animationPrefferedEnability[ _swichTransformMap[ transform.name ] ] = false;
                }

                if ( Math.Abs( transform.localScale.x ) > 0.99 && _swichTransformMap.ContainsKey( transform.name ) &&
                     _animationPrefferedEnability.ContainsKey( _swichTransformMap[ transform.name ] ) ) {
                    _animationPrefferedEnability[ _swichTransformMap[ transform.name ] ] = true;
                }
            }
        }

        // Every paired object is set to its stored preference each frame, even when nothing
        // changed.
        foreach ( KeyValuePair< Transform, bool > keyValuePair in _animationPrefferedEnability ) {
            keyValuePair.Key.gameObject.SetActive( keyValuePair.Value );
        }

       
        // The provider's states are applied last, so for any transform in both sets the provider's
        // value wins.
        if ( _animationTransformConstraintProvider != null ) {
            Dictionary< Transform, bool > animationTransformEnablity = _animationTransformConstraintProvider.GetAnimationTransformEnablity();

            foreach (KeyValuePair<Transform, bool> keyValuePair in animationTransformEnablity) {
                keyValuePair.Key.gameObject.SetActive(keyValuePair.Value);
            }
        }
    }

    /// <summary>
    /// Records marker scales before the animation runs, restarts a looping clip that has stopped,
    /// and resolves the pending promise as Finished when a clip that does not loop has stopped.
    /// </summary>
    private void Update() {
        foreach ( Transform transform in _swichTransform ) {
            _swichTransformSoonMap[ transform.name ] = transform.localScale.x;
        }

        if ( _lastAnimationLoop && !Animation.IsPlaying ) {
            Animation.CrossFade( LastAnimationName, 0.0f );
        }

        if ( !_lastAnimationLoop && Animation != null && !Animation.IsPlaying && _animationFinishDeferred != null ) {
            // The field is cleared before Resolve. If the resolve runs callbacks straight away and
            // one of them calls PlayAnimation, the new pending promise is kept, and this one is
            // not resolved a second time as Breaked.
            Task.ComplitionDeferred<AnimationFinishState> deferred = _animationFinishDeferred;
            _animationFinishDeferred = null;

            deferred.Resolve( AnimationFinishState.Finished );
        }
    }
}
