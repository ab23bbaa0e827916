/*
 * Routes Unity's Start, Update and OnDestroy callbacks to the Actor lifecycle methods, and finds
 * the scene's PlayerController on demand.
 */
using UnityEngine;

public class HUD : Actor
{

    private PlayerController _playerController;
    public PlayerController PlayerController
    {
        get
        {
            // A null search result is not kept, so the scene is searched again on every access
            // until a PlayerController exists.
            return this._playerController = this._playerController ?? FindObjectOfType<PlayerController>();
        }
    }

    // Use this for initialization
    void Start()
    {
        BeginPlay();
    }

    // Update is called once per frame
    void Update()
    {
        InternalTick();
    }

    void OnDestroy()
    {
        EndPlay();
    }

    public virtual void InitializeHUD()
    {
    }
}
