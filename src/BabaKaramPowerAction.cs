/*
 * Runs a scripted group dance as a power action. After the player's pawn plays its iPod animation,
 * living AI characters are sorted by character type. The first ones, up to what the spawn-point
 * table allows, are matched to dance points on a camera grid, the rest run off screen, and the
 * player walks to its own point. A shared counter of finished moves starts the dance once every
 * mover has reported. The dance then plays the level's list of sequence rows, each row animating
 * all dancers and the player together before the next begins. Music is paused on start and resumed
 * in EndPlay.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Audio;
using UnityEngine;
using Info;

public class BabaKaramPowerAction : BasePowerAction<BabaKaramPurchasableItem, BabaKaramPurchasableItemLevelInfo>
{
    /// <summary>
    /// One candidate pairing of a dancer with a dance point, used for the greedy nearest-first
    /// matching in BeginPlay; Distance is a squared distance, which sorts the same way as the true
    /// distance.
    /// </summary>
    private class PointPickToken
    {
        public int PointIndex { get; set; }
        public float Distance { get; set; }
        public AiController AiController { get; set; }
        public Point Point { get; set; }
    }

    public BabaKaramPowerAction()
    {
        PowerActionType = PowerActionType.Custom;
        InActiveWeapons = true;
    }

    #region Unity moethods

    /// <summary>
    /// Unity callbacks drive the base lifecycle: Start begins play, each Update ticks, and
    /// destruction ends play, which resumes the paused music.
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

    #endregion

    protected override void BeginPlay()
    {
        base.BeginPlay();

        // Game music is paused so the dance track can play; EndPlay resumes it.
        ServiceLocator.Resolve<IAudioService>().PauseMusic();

        var gameCamera = GameInfo.PlayerController.Camera;
        var playerPawn = (KerimPawn) GameInfo.PlayerController.Pawn;

        // Dance setup, deferred until the player's iPod animation ends; everything inside reads
        // live game state at that moment, not at the time BeginPlay ran.
        Action ipodAnimationFinished = () =>
        {
            var screenGrid = SceneCutSpawner.GetSceneCameraGrid(3, 9);

            // Only pawns that exist and have health above zero take part; dead or pawnless
            // controllers are neither moved nor counted.
            var aiControllers = GameInfo.AiControllers.Where(controller => controller.Pawn != null && controller.Pawn.Health > 0f)
                                                       .ToArray();

            // Stable sort by character type, ascending, so the lowest types become dancers and
            // later ones fill the run-away group.
            aiControllers = aiControllers.Select(controller => new { Type = (int)((AiCharacterInfo)((BasePawn)controller.Pawn).CharacterInfo).CharacterType, Controller = controller })
                                         .OrderBy(entry => entry.Type)
                                         .Select(entry => entry.Controller)
                                         .ToArray();

            int aiDancingCount = aiControllers.Length;
            // The dancer count indexes the spawn-point table (entry n lays out n dancers), so it is
            // capped at the last entry.
            if (aiDancingCount > Info.BabaKaramSpawnPoints.Length - 1)
                aiDancingCount = Info.BabaKaramSpawnPoints.Length - 1;

            // Example: with 6 live AIs and a table of 5 entries, the count is capped at 4, so the
            // first 4 dance and the last 2 run away.
            var dancingAiControllers = aiControllers.Take(aiDancingCount).ToArray();
            var runAwayAiControllers = aiControllers.Skip(aiDancingCount).ToArray();

            // Builds an n by n table: entry i*n+j pairs dance point i of layout n with dancer j
            // and stores the squared distance from that dancer to the point's grid position.
            var pointPickTokens = new PointPickToken[aiDancingCount * aiDancingCount];
            for (int i = 0; i < aiDancingCount; i++)
            {
                for (int j = 0; j < aiDancingCount; j++)
                {
                    pointPickTokens[i * aiDancingCount + j] = new PointPickToken()
                    {
                        AiController = dancingAiControllers[j],
                        Distance = (screenGrid[Info.BabaKaramSpawnPoints[aiDancingCount].AiMovePoints[i]] - dancingAiControllers[j].Pawn.transform.position)
                                    .sqrMagnitude,
                                    PointIndex = i,
                                    Point = Info.BabaKaramSpawnPoints[aiDancingCount].AiMovePoints[i]
                    };
                }
            }

            // Greedy matching: the closest remaining pair is taken, then every other pair using
            // that dancer or that point is dropped. After k picks, (n-k) squared pairs remain, so
            // First always has a pair until all n picks are made. Example with 2 dancers: A-p0 1,
            // B-p0 2, A-p1 5, B-p1 9 picks A-p0 first, leaving only B-p1.
            var pickListCache = pointPickTokens.OrderBy(token => token.Distance).ToList();
            var selectedPointTokens = new List<PointPickToken>();

            while (selectedPointTokens.Count < aiDancingCount)
            {
                var token = pickListCache.First();
                selectedPointTokens.Add(token);

                pickListCache.RemoveAll(candidate => candidate.AiController == token.AiController); 
                pickListCache.RemoveAll(candidate => candidate.PointIndex == token.PointIndex); 
            }

            int aiMoveCount = 0;
            // Every mover (dancers, runaways and the player) bumps aiMoveCount on success or
            // failure and then calls this check. Only the report that brings the count to dancers
            // + runaways + 1 schedules the dance 500 ms later. Example: with 3 dancers and 1
            // runaway, the fifth report starts it.
            Func<bool> checkAllAiMoves = () =>
            {
                if (aiMoveCount == aiDancingCount + runAwayAiControllers.Length + 1)
                {
                    SetTimer(TimeSpan.FromMilliseconds(500), () =>
                    {
                        StartBabaKaramSequence(dancingAiControllers);
                    }, true);

                    return true;
                }

                return false;
            };

            foreach (var pointPickToken in selectedPointTokens)
            {
                var pawn = ((BasePawn)pointPickToken.AiController.Pawn);
                // Each dancer walks with its moving animation and switches to its stand animation
                // after arriving or failing.
                pawn.PlayAnimation(pawn.MovingAnimation, true);
                pointPickToken.AiController.MoveTo(screenGrid[pointPickToken.Point])
                                           .Then(() =>
                                            {
                                                aiMoveCount ++;
                                                checkAllAiMoves();

                                                pawn.PlayAnimation(pawn.StandAnimation, true);
                                            },
                                            (type) =>
                                            {
                                                aiMoveCount++;
                                                checkAllAiMoves();

                                                pawn.PlayAnimation(pawn.StandAnimation, true);
                                            });
            }


            foreach (var controller in runAwayAiControllers)
            {
                var screenBoundry = gameCamera.Boundary();

                // Runaways head 4 units past the camera boundary on their own side, right if at or
                // past the camera's x, left otherwise, keeping their current height.
                var pos = controller.Pawn.transform.position.x >= GameInfo.PlayerController.Camera.Position.x ? 
                    new Vector3(screenBoundry.Right + 4, controller.Pawn.transform.position.y) :
                    new Vector3(screenBoundry.Left - 4, controller.Pawn.transform.position.y);

                var pawn = ((BasePawn)controller.Pawn);
                pawn.PlayAnimation(pawn.RunAnimation, true);

                controller.MoveTo(pos)
                          .Then(() =>
                            {
                                aiMoveCount++;
                                checkAllAiMoves();
                            },
                          (type) =>
                            {
                                aiMoveCount++;
                                checkAllAiMoves();
                            });
            }

            var playerBasePawn = ((BasePawn)GameInfo.PlayerController.Pawn);
            playerBasePawn.PlayAnimation(playerBasePawn.MovingAnimation, true);

            // The player walks to the layout's own point for this dancer count and is the +1 in
            // the check above.
            GameInfo.PlayerController.MoveTo(screenGrid[Info.BabaKaramSpawnPoints[aiDancingCount].KerimMovePoint])
                                    .Then(
                                        () => 
                                        {
                                            aiMoveCount ++;
                                            checkAllAiMoves();

                                            playerBasePawn.PlayAnimation(playerBasePawn.StandAnimation, true);
                                        },
                                        (type) => 
                                        {
                                            aiMoveCount++;
                                            checkAllAiMoves();

                                            playerBasePawn.PlayAnimation(playerBasePawn.StandAnimation, true);
                                        });

        };

        // Both handlers call the same setup, so a failed or interrupted iPod animation still leads
        // into the dance.
        playerPawn.PlayAnimation(Info.IpodTurnOnAnimation, false)
                  .Then(state => ipodAnimationFinished(), ipodAnimationFinished);
    }

    /// <summary>
    /// Plays a random looping dance track and makes every dancer face direction 1. It then builds
    /// per-character step functions for each sequence row and plays the level's rows one after
    /// another.
    /// </summary>
    private void StartBabaKaramSequence(AiController[] dancingAis)
    {
        ServiceLocator.Resolve<IAudioService>().Play(new GameAudioPlayBackInfo()
        {
            Actor = this,
            AudioData = Random(Info.BabakaramMusic),
            GameCategory = Audio.AudioGameCategory.BabaKaram,
            Loop = true
        });

        // Forced facing stays until the last row ends, when it is cleared for all AI controllers.
        foreach (var controller in dancingAis)
            controller.ForceFaceDirection = 1;

        GameInfo.PlayerController.transform.rotation = new Quaternion(1, 0, 0, 0);

        // Row j holds one promise-returning step per character, dancers first and the player last,
        // so running a row starts every character's step for that row at once.
        var characterBabakaramSequences = new Func<Task.Promise>[6][];
        for (int i = 0; i < characterBabakaramSequences.Length; i++)
            characterBabakaramSequences[i] = new Func<Task.Promise>[dancingAis.Length + 1];

        var charactersPawn = dancingAis.Select(controller => (BasePawn)controller.Pawn)
                                       .Concat(new[] { (BasePawn)GameInfo.PlayerController.Pawn })
                                       .ToArray();

        // The switch fills rows 0 to 4, and animation indices shift from row 2 on: row 2 plays
        // Animations[3] then Animations[2], while rows 3 and 4 play Animations[4] and
        // Animations[5].
        for (int j = 0; j < 6; j++)
        {
            for (int k = 0; k < charactersPawn.Length; k++)
            {
                // Declared inside the loop so each step closure keeps its own pawn and controller;
                // aiController is null when the pawn's controller is not an AiController, which
                // row 2 checks for.
                var currentPawn = charactersPawn[k];
                var aiController = currentPawn.Controller as AiController;

                switch (j)
                {
                    case 0:
                        characterBabakaramSequences[j][k] = () =>
                        {
                            var deferred = new Task.Deferred();
                            currentPawn.BabakaramSequencePlaying(0);
                            // The step's promise resolves whether the animation finishes or fails,
                            // so ThenAll in runToEnd is not held up by a failed animation.
                            currentPawn.PlayAnimation(Info.Animations[0], false).Then((state) => deferred.Resolve(), () => deferred.Resolve());

                            return deferred.Promise();

                        };
                        break;
                    case 1:
                        characterBabakaramSequences[j][k] = () =>
                        {
                            var deferred = new Task.Deferred();
                            currentPawn.BabakaramSequencePlaying(1);
                            currentPawn.PlayAnimation(Info.Animations[1], false).Then((state) => deferred.Resolve(), () => deferred.Resolve());

                            return deferred.Promise();
                        };
                        break;
                    case 2:
                        characterBabakaramSequences[j][k] = () =>
                        {
                            var deferred = new Task.Deferred();
                            currentPawn.BabakaramSequencePlaying(2);

                            // Side-step: the pawn first heads 10 units toward +x during
                            // Animations[3], then turns and heads 10 units toward -x from where it
                            // stands during Animations[2]. The step resolves only after the second
                            // part. Example: from x=0 it aims at 10; if it has reached 6 when the
                            // first animation ends, it then aims at -4.
                            float direction = 1;
                            var oldMaxSpeed = currentPawn.MaxSpeed;
                            // The walk speed is lowered for the side-step and restored when the
                            // second animation ends, whether it finishes or fails.
                            currentPawn.MaxSpeed = 2.5f;

                            Action playSecondryMove = () =>
                            {
                                direction = -1;

                                // Turns the controller and, for AIs, forces facing -1 so the walk
                                // back is shown facing the new way.
                                currentPawn.Controller.transform.rotation = new Quaternion(-1, 0, 0, 0);

                                if(aiController != null)
                                    aiController.ForceFaceDirection = -1;

                                currentPawn.Controller.MoveTo(
                                    new Vector3(
                                        currentPawn.transform.position.x + direction * 10f,
                                        currentPawn.transform.position.y, 0));

                                currentPawn.PlayAnimation(Info.Animations[2], false)
                                           .Then(state =>
                                            {
                                                // Stops any remaining walk so the pawn stays where
                                                // the animation ended, then restores speed and
                                                // resolves.
                                                currentPawn.Controller.CancelMoveTo();
                                                currentPawn.MaxSpeed = oldMaxSpeed;

                                                deferred.Resolve();
                                            },
                                            () =>
                                            {
                                                currentPawn.Controller.CancelMoveTo();
                                                currentPawn.MaxSpeed = oldMaxSpeed;

                                                deferred.Resolve();
                                            });
                            };

                            currentPawn.Controller.MoveTo(
                                new Vector3(
                                    currentPawn.transform.position.x + direction*10f, 
                                    currentPawn.transform.position.y, 0));

                            currentPawn.PlayAnimation(Info.Animations[3], false)
                                       .Then(state => playSecondryMove(), () => playSecondryMove());

                            return deferred.Promise();
                        };
                        break;
                    case 3:
                        characterBabakaramSequences[j][k] = () =>
                        {
                            var deferred = new Task.Deferred();
                            currentPawn.BabakaramSequencePlaying(3);
                            currentPawn.PlayAnimation(Info.Animations[4], false).Then((state) => deferred.Resolve(), () => deferred.Resolve());

                            return deferred.Promise();
                        };
                        break;
                    case 4:
                        characterBabakaramSequences[j][k] = () =>
                        {
                            var deferred = new Task.Deferred();
                            currentPawn.BabakaramSequencePlaying(4);
                            currentPawn.PlayAnimation(Info.Animations[5], false).Then((state) => deferred.Resolve(), () => deferred.Resolve());

                            return deferred.Promise();
                        };
                        break;
                }
            }
        }

        Action runToEnd = null;
        var index = 0;
        // Declared as null first so the lambda can call itself. index walks
        // PurchasableLevelInfo.Sequences, each entry naming a row to run. Example: Sequences [0,
        // 2, 1] runs row 0 for everyone and waits for all, then row 2, then row 1, then finishes.
        runToEnd = () =>
        {
            if (index < PurchasableLevelInfo.Sequences.Length)
            {
                Task.PromiseHelper.ThenAll(characterBabakaramSequences[PurchasableLevelInfo.Sequences[index]]
                                                .Select(func => (Task.IPromise)func())
                                                .ToArray())
                                                .Then(results =>
                                                {
                                                    index++;
                                                    runToEnd();
                                                });
            }
            else
            {
                // Clears forced facing on every AI controller in the game, not only the dancers,
                // before finalizing the power action.
                foreach (AiController controller in GameInfo.AiControllers)
                {
                    controller.ForceFaceDirection = null;
                }

                FinalizePowerAction();
            }
        };

        runToEnd();
    }

    /// <summary>
    /// Resumes the music paused in BeginPlay before the base cleanup runs.
    /// </summary>
    protected override void EndPlay()
    {
        ServiceLocator.Resolve<IAudioService>().ResumeMusic();

        base.EndPlay();
    }
}
