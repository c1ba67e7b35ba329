/*
 * Drives the bot survivors as a team through shared static state. Reset sorts the bots into one or
 * two groups. Coordinator hands out roles and targets each time it runs. A Pathfinding coroutine
 * for each bot carries out the role stored in that bot's private state field. Coordinator and the
 * coroutines talk only through that state field and the stopPath flag: Coordinator writes a new
 * state and raises stopPath, which breaks the coroutine's inner loop so it re-reads the state.
 * Per-group lists are indexed by group and member position, and a coroutine waits until Reset has
 * placed its bot in a group.
 */
using HarmonyLib;
using Logic.Mode;
using Milkstone.GameUtils.Mode;
using MelonLoader;
using Milkstone.Logic.Buffs;
using Milkstone.Utilities;
using Milkstone.Utilities.Extensions;
using Pathfinding;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Competitive
{
  public static class Investigator
  {
    /// <summary>
    /// Posts a system chat line under the survivor's character name by reaching the game's network
    /// logic through reflection. It looks up the persistent data type by name, invokes the generic
    /// GameManager.TryGetPersistentData for that type, and reads the object's private networkLogic
    /// field.
    /// </summary>
    public static void AddChatEntry( SurvivorData survivorData,
                                     string      chatEntry ) {
      Type            persistentDataType = AccessTools.TypeByName(  "Logic.Mode.WhiteNoisePersistentGameData" ) ;
      var             networkLogicRef = persistentDataType.GetField(           "networkLogic",     BindingFlags.NonPublic | BindingFlags.Instance ) ;
      var             tryGet          = typeof( GameManager ).GetMethod( nameof( GameManager.TryGetPersistentData      ) ).MakeGenericMethod( persistentDataType ) ;
      // The single null slot receives the out argument, because Invoke writes the found object
      // back into parameters[0].
      var             parameters      = new object[] { null } ;
      tryGet.Invoke( null, parameters ) ;
      object          persistentData  = parameters[ 0 ] ;
      var             networkLogic    = ( WhiteNoiseNetworkLogic ) networkLogicRef.GetValue( persistentData ) ;
      // Ids beginning with the seven letters "Classic" get a space after that prefix, so
      // "ClassicX" becomes "Classic X"; other ids are used unchanged.
      string          characterName   = survivorData.CharacterDefinition.Id.StartsWith( "Classic" ) ? "Classic " + survivorData.CharacterDefinition.Id.Substring( 7 ) : survivorData.CharacterDefinition.Id ;
      networkLogic.AddChatEntry( WhiteNoiseNetworkLogic.ChatMsgTypes.SysMessage, characterName, false, chatEntry, survivorData.IsAlive, false, true ) ;
    }

    /// <summary>
    /// Reassigns roles in a fixed order. It clears danger flags when the monster is in SHATTER,
    /// CONFUSE or SEARCH, sends one rescuer to a caught survivor, moves flagged groups into escape,
    /// and then settles each member's state. A change reaches a running coroutine by writing its
    /// state and raising stopPath.
    /// </summary>
    public static void Coordinator() {
      // Once the monster enters one of these states, any CreatureSpotted flag raised by a follower is
      // dropped, so that group's members are no longer sent into SPECIAL_ESCAPE below.
      if ( StageScript.Instance.Monster.Data.State == MonsterData.MonsterStates.SHATTER ||
           StageScript.Instance.Monster.Data.State == MonsterData.MonsterStates.CONFUSE ||
           StageScript.Instance.Monster.Data.State == MonsterData.MonsterStates.SEARCH ) {
        for ( int x = 0 ; x < CreatureSpotted.Count ; x++ ) {
          CreatureSpotted[ x ] = false ;
        }
      }

      // Only one rescuer is ever sent, because Savior stays true until Reset and later captures
      // get no BREAK assignment.
      if ( StageScript.Instance.Monster.Data.CaughtSurvivor != null &&
           StageScript.Instance.Monster.Data.CaughtSurvivor.LivesLeft > 0 &&
           !Savior ) {
        SurvivorController savior = null ;
        for ( int x = 0 ; x < Investigators.Count ; x++ ) {
          for ( int y = 0 ; y < Investigators[ x ].Count ; y++ ) {
            if ( Investigators[ x ][ y ].Data == StageScript.Instance.Monster.Data.CaughtSurvivor ) {
              continue ;
            }

            // Candidates leave out the caught survivor, dead bots and any bot more than 30 units
            // from the monster.
            if ( !Investigators[ x ][ y ].Data.IsAlive ||
                 Vector3.Distance( Investigators[ x ][ y ].transform.position, StageScript.Instance.Monster.transform.position ) > 30.0f ) {
              continue ;
            }

            // A candidate replaces the current pick when its distance to the monster is no greater
            // than the pick's; with only one candidate in range, that candidate is chosen.
            if ( savior == null ||
                 Vector3.Distance( Investigators[ x ][ y ].transform.position, StageScript.Instance.Monster.transform.position ) <= Vector3.Distance( savior.transform.position, StageScript.Instance.Monster.transform.position ) ) {
              savior = Investigators[ x ][ y ] ;
            }
          }
        }

        if ( savior != null ) {
          // BREAK makes the bot's coroutine head for the monster, and stopPath breaks whatever
          // loop the coroutine was running so it picks up the new state.
          state( ( SurvivorBotEntityMovement ) savior.Movement ) = SurvivorBotEntityMovement.SurvivorStates.BREAK ;
          stopPath( ( SurvivorBotEntityMovement ) savior.Movement ) = true ;
          Savior = true ;
        }
      }

      for ( int x = 0 ; x < Investigators.Count ; x++ ) {
        // CreatureSpotted[x] is raised by a following member that notices danger. While it is set, each
        // member within 30 units of a flashed, tiring or terrified monster is switched to
        // SPECIAL_ESCAPE.
        if ( CreatureSpotted[ x ] ) {
          for ( int y = 0 ; y < Investigators[ x ].Count ; y++ ) {
            var survivorBotEntityMovement = ( SurvivorBotEntityMovement ) Investigators[ x ][ y ].Movement ;

            if ( StageScript.Instance.Monster.Data.IsFlashed ||
                 StageScript.Instance.Monster.Data.IsLosingEndurance ||
                 StageScript.Instance.Monster.Data.IsTerror ) {
              if ( state( survivorBotEntityMovement ) != SurvivorBotEntityMovement.SurvivorStates.SPECIAL_ESCAPE &&
                   Vector3.Distance( Investigators[ x ][ y ].transform.position, StageScript.Instance.Monster.transform.position ) < 30.0f ) {
                // IDLE and SEARCH members count as the group's leaders, so leaving either state
                // lowers Leaders[x].
                if ( state( survivorBotEntityMovement ) == SurvivorBotEntityMovement.SurvivorStates.SEARCH ||
                     state( survivorBotEntityMovement ) == SurvivorBotEntityMovement.SurvivorStates.IDLE ) {
                  Leaders[ x ]-- ;
                }

                state( survivorBotEntityMovement )    = SurvivorBotEntityMovement.SurvivorStates.SPECIAL_ESCAPE ;
                stopPath( survivorBotEntityMovement ) = true ;
              }
            }
          }
        }

        for ( int y = 0 ; y < Investigators[ x ].Count ; y++ ) {
          // A captured member drops both claims, leaves the leader count if it held a leading
          // state, and returns to NONE.
          if ( state( ( SurvivorBotEntityMovement ) Investigators[ x ][ y ].Movement ) != SurvivorBotEntityMovement.SurvivorStates.NONE &&
               StageScript.Instance.Monster.Data.CaughtSurvivor != null &&
               Investigators[ x ][ y ] == StageScript.Instance.Monster.Data.CaughtSurvivor.Controller ) {
            if ( state( ( SurvivorBotEntityMovement ) Investigators[ x ][ y ].Movement ) == SurvivorBotEntityMovement.SurvivorStates.SEARCH ||
                 state( ( SurvivorBotEntityMovement ) Investigators[ x ][ y ].Movement ) == SurvivorBotEntityMovement.SurvivorStates.IDLE ) {
              Leaders[ x ]-- ;
            }

            TargetFinaleKeyInstances[ x ][ y ] = null ;
            TargetGoalInstances     [ x ][ y ] = null ;

            state( ( SurvivorBotEntityMovement ) Investigators[ x ][ y ].Movement ) = SurvivorBotEntityMovement.SurvivorStates.NONE ;
            stopPath( ( SurvivorBotEntityMovement ) Investigators[ x ][ y ].Movement ) = true ;
          }

          // The caught member gets no new role until it is released.
          if ( StageScript.Instance.Monster.Data.CaughtSurvivor != null &&
               Investigators[ x ][ y ] == StageScript.Instance.Monster.Data.CaughtSurvivor.Controller ) {
            continue ;
          }

          var botEntity = ( SurvivorBotEntityMovement ) Investigators[ x ][ y ].Movement ;

          // Dead members are set to UID only once; the state check keeps stopPath from being
          // raised again on every run.
          if ( !Investigators[ x ][ y ].Data.IsAlive &&
               state( botEntity ) != SurvivorBotEntityMovement.SurvivorStates.UID ) {
            if ( state( botEntity ) == SurvivorBotEntityMovement.SurvivorStates.SEARCH ||
                 state( botEntity ) == SurvivorBotEntityMovement.SurvivorStates.IDLE ) {
              Leaders[ x ]-- ;
            }
            state( botEntity ) = SurvivorBotEntityMovement.SurvivorStates.UID ;
            stopPath( botEntity ) = true ;
            continue ;
          }

          // A member in NONE leads when its group has no leaders or the finale is on, and
          // otherwise follows its partner as UID.
          if ( state( botEntity ) == SurvivorBotEntityMovement.SurvivorStates.NONE ) {
            Competitive.Instance.LoggerInstance.Msg( $"Split #{x} has {Leaders[ x ]} leaders." ) ;

            if ( Leaders[ x ] == 0 ||
                 StageScript.Instance.IsFinale ) {
              // During the finale the member's goal is dropped and it claims the nearest finale
              // key that no member holds, then searches for it. The result is null when every key
              // is picked or claimed.
              if ( StageScript.Instance.IsFinale ) {
                stopPath   ( ( SurvivorBotEntityMovement ) Investigators[ x ][ y ]. Movement ) = true ;
                TargetGoalInstances[ x ][ y ] = null ;
                TargetFinaleKeyInstances[ x ][ y ] = GetNearestFinaleKeyInstance( Investigators[ x ][ y ].transform.position ) ;
                if ( TargetFinaleKeyInstances[ x ][ y ] != null ) {
                  state( botEntity ) = SurvivorBotEntityMovement.SurvivorStates.SEARCH ;
                }
              }
              else {
                // A held goal stays claimed while it is uncleared, interactable or an egg, and
                // valid for bots. Otherwise the member is interrupted and claims the nearest
                // unclaimed goal, which can be null.
                if ( TargetGoalInstances[ x ][ y ] != null ) {
                  bool stillValid = !TargetGoalInstances[ x ][ y ].IsCleared &&
                               ( TargetGoalInstances[ x ][ y ].IsInteractable ||
                                 TargetGoalInstances[ x ][ y ] is EggInstance ) &&
                               TargetGoalInstances[ x ][ y ].IsValidBotGoal ;
                  if ( !stillValid ) {
                    stopPath( ( SurvivorBotEntityMovement ) Investigators[ x ][ y ].Movement ) = true ;
                    TargetGoalInstances[ x ][ y ] = GetNearestGoalInstance( Investigators[ x ][ y ].transform.position ) ;
                  }
                  // A member still holding a claim searches for it again as a leader.
                  if ( TargetGoalInstances[ x ][ y ] != null ) {
                    state( botEntity ) = SurvivorBotEntityMovement.SurvivorStates.SEARCH ;
                    Leaders[ x ]++ ;
                  }
                }
                else {
                  // With no goal to chase, the member becomes a wandering leader and is added to
                  // Leaders[x].
                  state( botEntity ) = SurvivorBotEntityMovement.SurvivorStates.IDLE ;
                  Leaders[ x ]++ ;
                }
              }
            }
            else {
              // Another member already leads, so this one follows its partner.
              state( botEntity ) = SurvivorBotEntityMovement.SurvivorStates.UID ;
            }
          }
        }
      }
    }

    /// <summary>
    /// Returns the closest unpicked finale key that no member of any group has claimed, or null
    /// when none is left. Claims are read from every entry of TargetFinaleKeyInstances, so a key
    /// the caller already holds is skipped too.
    /// </summary>
    public static FinaleKeyInstance GetNearestFinaleKeyInstance( Vector3 survivorPosition ) {
      FinaleKeyInstance finaleKeyInstance = null ;
      foreach ( var finaleKey in StageScript.Instance.FinaleKeys ) {
        if ( finaleKey != null &&
             !finaleKey.IsPicked ) {
          bool unclaimed = true ;
          foreach ( var claims in TargetFinaleKeyInstances ) {
            if ( claims.Contains( finaleKey ) ) {
              unclaimed = false ;
              break ;
            }
          }

          if ( !unclaimed ) continue ;

          // The strict less-than keeps the first of two equally distant keys.
          if ( finaleKeyInstance == null ||
               Vector3.Distance( survivorPosition, finaleKey.transform.position ) < Vector3.Distance( survivorPosition, finaleKeyInstance.transform.position ) )
            finaleKeyInstance = finaleKey ;
        }
      }

      return finaleKeyInstance ;
    }

    /// <summary>
    /// Returns the closest unclaimed goal that is uncleared, interactable or an egg, and valid for
    /// bots, or null when none qualifies. The SEARCH loop uses the same test to drop a goal. A goal
    /// held by any member, including the caller, is skipped.
    /// </summary>
    public static GoalInstance GetNearestGoalInstance( Vector3 survivorPosition ) {
      GoalInstance goalInstance = null ;
      foreach ( var goal in StageScript.Instance.Goals ) {
        if ( goal != null              &&
             !goal.IsCleared           &&
             ( goal.IsInteractable ||
               goal is EggInstance ) &&
             goal.IsValidBotGoal ) {
          bool unclaimed = true ;
          foreach ( var claims in TargetGoalInstances ) {
            if ( claims.Contains( goal ) ) {
              unclaimed = false ;
              break ;
            }
          }

          if ( !unclaimed ) continue ;

          if ( goalInstance == null ||
               Vector3.Distance( survivorPosition, goal.transform.position ) < Vector3.Distance( survivorPosition, goalInstance.transform.position ) )
            goalInstance = goal ;
        }
      }

      return goalInstance ;
    }

    /// <summary>
    /// Writes the path and the optional target into the bot's private movement fields, then hands
    /// the same path to its Seeker. The polling loops treat a null currentPath, together with a
    /// lastAssignedPath in Complete state, as the end of a walk.
    /// </summary>
    public static void Pathfind( SurvivorBotEntityMovement survivorBotEntityMovement,
                                 Path                      path,
                                 Vector3?                  targetPosition ) {
      lastAssignedPath( survivorBotEntityMovement )       = path ;
      Investigator.targetPosition( survivorBotEntityMovement ) = targetPosition ;
      seeker( survivorBotEntityMovement ).StartPath( lastAssignedPath( survivorBotEntityMovement ) ) ;
    }

    /// <summary>
    /// Coroutine for one bot that runs the role held in the bot's state field. Each pass of the
    /// outer loop waits a frame, finds the bot's group once, and lowers stopPath. It then enters
    /// the inner loop for the current state. An inner loop ends on stopPath, on its own exit test,
    /// or after five seconds for searches, and the outer loop then re-reads the state.
    /// </summary>
    public static IEnumerator Pathfinding( SurvivorBotEntityMovement __instance ) {
      // Starting in NONE leaves the first role choice to Coordinator.
      state( __instance ) = SurvivorBotEntityMovement.SurvivorStates.NONE ;
      float searchTime = 0.0f ;
      List<SurvivorController> Group = null ;
      while ( true ) {
        // yield return null resumes the coroutine on the next frame.
        yield return null ;

        // searchTime times the SEARCH walks, and resetting it here gives each new walk its own
        // five-second budget.
        searchTime = 0.0f ;

        // The group is looked up once and cached; until Reset has placed this bot in a group, the
        // coroutine idles.
        if ( Group == null ) {
          if ( Investigators == null ) {
            continue ;
          }

          foreach ( var candidate in Investigators ) {
            if ( candidate.Contains( __instance.Controller ) ) {
              Group = candidate ;
              break ;
            }
          }

          if ( Group == null ) {
            continue ;
          }
        }

        // stopPath works as a one-shot interrupt. Coordinator raises it to break an inner loop,
        // and it is lowered here before the next state runs, so a raise made while the bot sits in
        // NONE is discarded.
        stopPath( __instance ) = false ;
        
        if ( state( __instance ) == SurvivorBotEntityMovement.SurvivorStates.NONE ) {
          continue ;
        }

        // In BREAK the rescuer announces itself in quick chat and text chat, then sprints toward
        // where the monster stands.
        if ( state( __instance ) == SurvivorBotEntityMovement.SurvivorStates.BREAK ) {
          StageScript.Instance.QuickChatReceived( __instance.Controller.PlayerSlot, 3, 0 ) ;
          AddChatEntry( __instance.Controller.Data, "Don't worry, I got this!" ) ;
          var Path = ABPath.Construct( __instance.Controller.transform.position, StageScript.Instance.Monster.transform.position ) ;
          sprint( __instance )                = true ;
          Pathfind( ( SurvivorBotEntityMovement ) __instance.Controller.Movement, Path, StageScript.Instance.Monster.transform.position ) ;
          while ( true ) {
            yield return null ;

            // Releasing the captive sets the state to NONE and ends this loop, as does stopPath.
            if ( StageScript.Instance.Monster.Data.CaughtSurvivor == null ) {
              state( __instance ) = SurvivorBotEntityMovement.SurvivorStates.NONE ;
              break ;
            }

            if ( stopPath( __instance ) ) {
              break ;
            }

            // A finished path is restarted toward the monster's current position.
            if ( currentPath( __instance )      == null &&
                 lastAssignedPath( __instance ) != null &&
                 lastAssignedPath( __instance ).CompleteState == PathCompleteState.Complete ) {
              Pathfind( __instance, ABPath.Construct( __instance.Controller.transform.position, StageScript.Instance.Monster.transform.position ), StageScript.Instance.Monster.transform.position ) ;
            }
          }
          continue ;
        }

        // In SPECIAL_ESCAPE the bot follows a FleePath away from the monster, with no target
        // position.
        if ( state( __instance ) == SurvivorBotEntityMovement.SurvivorStates.SPECIAL_ESCAPE ) {
          var Path = FleePath.Construct( __instance.Controller.transform.position, StageScript.Instance.Monster.transform.position, 25000 ) ;
          stateStartTime(  __instance ) = Time.time ;
          lastAssignedPath( __instance ) = Path ;
          targetPosition(  __instance ) = null ;
          seeker(          __instance ).StartPath( lastAssignedPath( __instance ) ) ;
          while ( true ) {
            yield return null ;

            // The bot sprints only while it is within 10 units of the monster.
            sprint( __instance ) = Vector3.Distance( __instance.Controller.transform.position, StageScript.Instance.Monster.transform.position ) < 10.0f ;

            if ( stopPath( __instance ) ) {
              break ;
            }

            // Escape ends once the monster stops losing endurance, even if it began because the
            // monster was flashed or terrified. The bot returns to NONE so Coordinator can
            // reassign it.
            if ( !StageScript.Instance.Monster.Data.IsLosingEndurance ) {
              state( __instance ) = SurvivorBotEntityMovement.SurvivorStates.NONE ;
              break ;
            }

            // Each finished flee path is replaced by a new one from the bot's current position.
            if ( currentPath( __instance ) == null &&
                 lastAssignedPath( __instance ) != null &&
                 lastAssignedPath( __instance ).CompleteState == PathCompleteState.Complete ) {
              Pathfind( __instance,
                        FleePath.Construct( __instance.Controller.transform.position, StageScript.Instance.Monster.transform.position, 25000 ),
                        null ) ;
            }
          }
          continue ;
        }

        if ( state( __instance ) == SurvivorBotEntityMovement.SurvivorStates.SEARCH ) {
          // In the finale the bot walks, without sprinting, to the key claimed for it. The claim
          // is found by group index and member index, which match TargetFinaleKeyInstances because
          // Reset fills both lists together.
          if ( StageScript.Instance.IsFinale ) {
            var finaleKeyInstance = TargetFinaleKeyInstances[ Investigators.IndexOf( Group ) ][ Group.IndexOf( __instance.Controller ) ] ;
            var Path              = ABPath.Construct( __instance.Controller.transform.position, finaleKeyInstance.transform.position ) ;
            sprint( __instance )                = false ;
            stateStartTime(  __instance ) = Time.time ;
            lastAssignedPath( __instance )        = Path ;
            targetPosition( __instance )          = finaleKeyInstance.transform.position ;
            seeker( __instance ).StartPath( lastAssignedPath( __instance ) ) ;
            while ( true ) {
              yield return null ;

              // After five seconds the walk is dropped; since the state stays SEARCH, the next
              // pass plans a fresh path to the same key.
              searchTime += Time.deltaTime ;
              if ( searchTime > 5.0f ) {
                stopPath( __instance ) ;
                break ;
              }

              // Unity objects compare equal to null once destroyed, so a removed key ends the
              // search just as a picked one does.
              if ( finaleKeyInstance == null ||
                   finaleKeyInstance.IsPicked ) {
                targetGoal( __instance ) = null ;
                state( __instance )      = SurvivorBotEntityMovement.SurvivorStates.NONE ;
                break ;
              }
              else if ( stopPath( __instance ) ) {
                break ;
              }

              // Reaching the key only ends this walk, and the next pass paths to it again until it
              // is picked.
              if ( currentPath( __instance )      == null &&
                   lastAssignedPath( __instance ) != null &&
                   lastAssignedPath( __instance ).CompleteState == PathCompleteState.Complete ) {
                break ;
              }
            }
            continue ;
          }

          // The goal search uses the same index pairing as the finale branch, reading the claim
          // from TargetGoalInstances.
          var goalInstance = TargetGoalInstances[ Investigators.IndexOf( Group ) ][ Group.IndexOf( __instance.Controller ) ] ;
          {
            var Path = ABPath.Construct( __instance.Controller.transform.position, goalInstance.transform.position ) ;
            sprint( __instance )                = false ;
            stateStartTime(  __instance ) = Time.time ;
            lastAssignedPath( __instance )        = Path ;
          }
          targetPosition( __instance ) = goalInstance.transform.position ;
          seeker( __instance ).StartPath( lastAssignedPath( __instance ) ) ;
          while ( true ) {
            yield return null ;

            searchTime += Time.deltaTime ;
            if ( searchTime > 5.0f ) {
              stopPath( __instance ) ;
              break ;
            }

            // A goal that fails the GetNearestGoalInstance test is unclaimed, and the bot leaves
            // the leader count and returns to NONE. From there Coordinator makes it IDLE when no
            // leaders remain, or a follower otherwise.
            if ( goalInstance == null ||
                 ( goalInstance.IsCleared ||
                   ( goalInstance is not EggInstance &&
                     !goalInstance.IsInteractable ) ) ||
                 !goalInstance.IsValidBotGoal ) {
              targetGoal( __instance )                                                       = null ;
              TargetGoalInstances[ Investigators.IndexOf( Group ) ][ Group.IndexOf( __instance.Controller ) ] = null ;
              Leaders[ Investigators.IndexOf( Group ) ] -= 1 ;
              state( __instance )                                                            = SurvivorBotEntityMovement.SurvivorStates.NONE ;

              break ;
            }
            else if ( stopPath( __instance ) ) {
              break ;
            }

            if ( currentPath( __instance )      == null &&
                 lastAssignedPath( __instance ) != null &&
                 lastAssignedPath( __instance ).CompleteState == PathCompleteState.Complete ) {
              break ;
            }
          }
          continue ;
        }

        if ( state( __instance ) == SurvivorBotEntityMovement.SurvivorStates.IDLE ) {
          // A bot more than 20 units from the nearest unclaimed goal calls on its group to follow
          // before it starts wandering.
          var nearestGoalInstance = GetNearestGoalInstance( __instance.Controller.transform.position ) ;
          if ( nearestGoalInstance == null ||
               Vector3.Distance( __instance.Controller.transform.position, nearestGoalInstance.transform.position ) > 20f ) {
            AddChatEntry( __instance.Controller.Data, "Follow me!" ) ;
            StageScript.Instance.QuickChatReceived( __instance.Controller.PlayerSlot, 0, 0 ) ;
          }

          // The bot wanders along a random path from its own position.
          var randomPath = RandomPath.Construct( __instance.Controller.transform.position, 50000 ) ;
          Pathfind( __instance, randomPath, null ) ;
          while ( true ) {
            yield return null ;

            // The nearest unclaimed goal is recomputed every frame, and the checks below run in
            // priority order.
            var goalInstance = GetNearestGoalInstance( __instance.Controller.transform.position ) ;

            // A stop request keeps a state its writer set.
            if ( stopPath( __instance ) ) {
              if ( state( __instance ) == SurvivorBotEntityMovement.SurvivorStates.IDLE ) {
                state( __instance ) = SurvivorBotEntityMovement.SurvivorStates.NONE ;
              }
              break ;
            }
            else if ( StageScript.Instance.Monster.Data.CaughtSurvivor == __instance.Controller.Data ) {
              Leaders[ Investigators.IndexOf( Group ) ] -= 1 ;
              state( __instance ) = SurvivorBotEntityMovement.SurvivorStates.NONE ;
              break ;
            }
            else if ( goalInstance != null &&
                      Vector3.Distance( __instance.Controller.transform.position, goalInstance.transform.position ) <= 20f ) {
              TargetGoalInstances[ Investigators.IndexOf( Group ) ][ Group.IndexOf( __instance.Controller ) ] = goalInstance ;
              if ( goalInstance is     BookInstance ) AddChatEntry( __instance.Controller.Data, "I'm hearing a grimoire!" ) ;
              if ( goalInstance is     CombinationLockInstance ) AddChatEntry( __instance.Controller.Data, "I'm hearing a chest!" ) ;
              if ( goalInstance is     EggInstance ) AddChatEntry( __instance.Controller.Data, "I'm hearing a prism!" ) ;
              if ( goalInstance is     RitualPentagramInstance ) AddChatEntry( __instance.Controller.Data, "I'm hearing a rift!" ) ;
              if ( goalInstance is     TapeInstance ) AddChatEntry( __instance.Controller.Data, "I'm hearing a tape!" ) ;
              StageScript.Instance.ContextualChatReceived( __instance.Controller.PlayerSlot, ContextualTypes.NotificationClue, 0, 0, 0 ) ;
              state( __instance ) = SurvivorBotEntityMovement.SurvivorStates.SEARCH ;
              break ;
            }
            else if ( goalInstance != null &&
                      __instance.Controller.Data.CompassCooldown.IsMaxedOut ) {
              __instance.Controller.Data.CompassCooldown.Reset() ;
              TargetGoalInstances[ Investigators.IndexOf( Group ) ][ Group.IndexOf( __instance.Controller ) ] = GetNearestGoalInstance( __instance.Controller.transform.position ) ;
              state( __instance ) = SurvivorBotEntityMovement.SurvivorStates.SEARCH ;
              break ;
            }
            else if ( currentPath( __instance )      == null &&
                      lastAssignedPath( __instance ) != null &&
                      lastAssignedPath( __instance ).CompleteState == PathCompleteState.Complete ) {
              var newRandomPath = RandomPath.Construct( __instance.Controller.transform.position, 50000 ) ;
              Pathfind( __instance, newRandomPath, null ) ;
            }
          }
        }

        if ( state( __instance ) == SurvivorBotEntityMovement.SurvivorStates.UID ) {
          // Each member follows the one before it in its group, wrapping around. In a group of
          // three, member 0 follows member 2 and member 1 follows member 0; a lone member is its
          // own partner.
          int Partner = Group.IndexOf( __instance.Controller ) - 1 ;
          if ( Partner < 0 ) Partner = Group.Count - 1 ;
          var Path = ABPath.Construct( __instance.Controller.transform.position, Group[ Partner ].transform.position ) ;
          stateStartTime(  __instance ) = Time.time ;
          lastAssignedPath( __instance )        = Path ;
          targetPosition( __instance )          = Group[ Partner ].transform.position ;
          seeker( __instance ).StartPath( lastAssignedPath( __instance ) ) ;
          while ( true ) {
            yield return null ;

            // If the partner is dead the loop ends and the bot returns to NONE for Coordinator to
            // reassign.
            if ( !Group[ Partner ].Data.IsAlive ) {
              state( __instance ) = SurvivorBotEntityMovement.SurvivorStates.NONE ;
              break ;
            }

            // The bot sprints only to close a gap of more than 10 units.
            sprint( __instance ) = Vector3.Distance( __instance.Controller.transform.position, Group[ Partner ].transform.position ) > 10.0f ;

            if ( stopPath( __instance ) ) {
              break ;
            }

            // Danger means the monster can see this bot, or the monster is within 20 units while
            // it is losing endurance, flashed, lit by a flashlight, dizzy, under direct light or
            // having a totem placed. Because && binds tighter than ||, each distance test pairs
            // with the flag before it.
            if ( __instance.Controller.Data.CurrentMonsterVisibility > 0.0f ||
                 ( StageScript.Instance.Monster.Data.IsLosingEndurance &&
                   Vector3.Distance( __instance.Controller.transform.position, StageScript.Instance.Monster.transform.position ) < 20.0f ) ||
                 ( StageScript.Instance.Monster.Data.IsFlashed &&
                   Vector3.Distance( __instance.Controller.transform.position, StageScript.Instance.Monster.transform.position ) < 20.0f ) ||
                 StageScript.Instance.Monster.Data.FlashlightVisibility > 0.0f &&
                 Vector3.Distance( __instance.Controller.transform.position, StageScript.Instance.Monster.transform.position ) < 20.0f ||
                 StageScript.Instance.Monster.Data.IsDizzy &&
                 Vector3.Distance( __instance.Controller.transform.position, StageScript.Instance.Monster.transform.position ) < 20.0f ||
                 ( StageScript.Instance.Monster.Data.UnderDirectLight &&
                   Vector3.Distance( __instance.Controller.transform.position, StageScript.Instance.Monster.transform.position ) < 20.0f ) ||
                 ( StageScript.Instance.Monster.Data.TotemBeingPlaced &&
                   Vector3.Distance( __instance.Controller.transform.position, StageScript.Instance.Monster.transform.position ) < 20.0f ) ) {
              // The first member to notice danger raises its group's CreatureSpotted flag and sends
              // quick-chat message 1. Coordinator then moves members within 30 units into escape
              // if the monster is also flashed, losing endurance or in terror. The flag is not
              // raised in the monster states where Coordinator clears it.
              if ( !CreatureSpotted[ Investigators.IndexOf( Group ) ] &&
                   StageScript.Instance.Monster.Data.State != MonsterData.MonsterStates.SHATTER &&
                   StageScript.Instance.Monster.Data.State != MonsterData.MonsterStates.CONFUSE &&
                   StageScript.Instance.Monster.Data.State != MonsterData.MonsterStates.SEARCH ) {
                StageScript.Instance.QuickChatReceived( __instance.Controller.PlayerSlot, 1, 0 ) ;
                CreatureSpotted[ Investigators.IndexOf( Group ) ] = true ;
              }
            }

            // A finished path is replaced by one to the partner's current position, with no target
            // position.
            if ( currentPath( __instance )      == null &&
                 lastAssignedPath( __instance ) != null &&
                 lastAssignedPath( __instance ).CompleteState == PathCompleteState.Complete ) {
              var newPath = ABPath.Construct( __instance.Controller.transform.position, Group[ Partner ].transform.position ) ;
              Pathfind( __instance, newPath, null ) ;
            }
          }
        }
      }
    }

    /// <summary>
    /// Rebuilds all shared state for a new round. Group 0 always exists. A second group is added
    /// when there are two or more bots, unless there are stealthy bots and fewer than two other
    /// bots. Each bot gets a null claim in both target lists, so claim indices match member
    /// indices.
    /// </summary>
    public static void Reset() {
      // Inner lists are cleared before the outer ones, and then group 0's entries are recreated in
      // all five per-group lists.
      Discovered.Clear() ;
      foreach ( var group in Investigators )
        group.Clear() ;
      CreatureSpotted.Clear() ;
      Leaders.Clear() ;
      Savior = false ;
      TargetFinaleKeyInstances.Clear() ;
      TargetGoalInstances.Clear() ;
      Investigators.Clear() ;
      Investigators.Add( new List< SurvivorController >() ) ;
      TargetFinaleKeyInstances.Add( new List< FinaleKeyInstance >() ) ;
      TargetGoalInstances.Add( new List< GoalInstance >() ) ;
      CreatureSpotted.Add( false ) ;
      Leaders.Add( 0 ) ;
      int botCount = 0 ;
      var stealthyBots = new List<SurvivorController>() ;
      foreach ( var Survivor in StageScript.Instance.Survivors ) {
        if ( Survivor.IsBot ) {
          if( Competitive.Instance.IsDeveloper )
            Competitive.Instance.LoggerInstance.Msg( $"[BOT] {Survivor.Data.CharacterDefinition.Id} has a Stealth of {Survivor.Data.Stealth.BaseValue}." ) ;
          // A base Stealth of at least 1.25 puts the bot in stealthyBots.
          if ( Survivor.Data.Stealth.BaseValue >= 1.25f ) stealthyBots.Add( Survivor ) ;
          botCount++ ;
        }
        else {
          if( Competitive.Instance.IsDeveloper )
            Competitive.Instance.LoggerInstance.Msg( $"{Survivor.Data.CharacterDefinition.Id} has a Stealth of {Survivor.Data.Stealth.BaseValue}." ) ;
        }
      }

      if ( botCount > 1 ) {
        // Four bots with one stealthy leave three others, so there are two groups. Three bots with
        // two stealthy leave one other, so there is one group. Two bots with none stealthy also
        // give two groups.
        if ( stealthyBots.Count > 0 && botCount - stealthyBots.Count < 2 ) { }
        else {
          Investigators.Add( new List< SurvivorController >() ) ;
          CreatureSpotted.Add( false ) ;
          Leaders.Add( 0 ) ;
          TargetFinaleKeyInstances.Add( new List< FinaleKeyInstance >() ) ;
          TargetGoalInstances.Add( new List< GoalInstance >() ) ;
        }
      }

      foreach ( var Survivor in StageScript.Instance.Survivors ) {
        if ( !Survivor.IsBot ) continue ;
        if ( Investigators.Count > 1 ) {
          // With two or more stealthy bots, those bots form group 1 and the rest form group 0.
          if ( stealthyBots.Count > 1 ) {
            TargetFinaleKeyInstances[ stealthyBots.Contains( Survivor ) ? 1 : 0 ].Add( null ) ;
            TargetGoalInstances[ stealthyBots.Contains( Survivor ) ? 1 : 0 ].Add( null ) ;
            Investigators[ stealthyBots.Contains( Survivor ) ? 1 : 0 ].Add( Survivor ) ;
            continue ;
          }
          else {
            // Otherwise bots alternate, since group 1 takes a bot only when group 0 is larger;
            // four bots land in groups 0, 1, 0, 1, whatever their stealth.
            if ( Investigators[ 0 ].Count > Investigators[ 1 ].Count ) {
              TargetFinaleKeyInstances[ 1 ].Add( null ) ;
              TargetGoalInstances[ 1 ].Add( null ) ;
              Investigators[ 1 ].Add( Survivor ) ;
            }
            else {
              TargetFinaleKeyInstances[ 0 ].Add( null ) ;
              TargetGoalInstances[ 0 ].Add( null ) ;
              Investigators[ 0 ].Add( Survivor ) ;
            }
          }
        }
        else {
          // With one group, every bot joins group 0.
          TargetFinaleKeyInstances[ 0 ].Add( null ) ;
          TargetGoalInstances[ 0 ].Add( null ) ;
          Investigators[ 0 ].Add( Survivor ) ;
        }
      }

      foreach ( var group in Investigators ) group.Sort( ( a, b ) => a.Data.Exploration.Value.CompareTo( b.Data.Exploration.Value ) ) ;

      Competitive.Instance.LoggerInstance.Msg( $"There are {stealthyBots.Count} survivors with 7+ Stealth and {botCount - stealthyBots.Count} survivors with 6- Stealth." ) ;

      for ( int group = 0 ; group < Investigators.Count ; group++ ) {
        for ( int member = 0 ; member < Investigators[ group ].Count ; member++ ) {
          Competitive.Instance.LoggerInstance.Msg( $"Group #{group}: {Investigators[ group ][ member ].Data.CharacterDefinition.Id}" ) ;
        }
      }
    }

    /// <summary>
    /// These FieldRef accessors give by-reference reads and writes to private fields of the game's
    /// bot movement classes. Through them Coordinator and the coroutine share state, stopPath and
    /// the path fields with each bot.
    /// </summary>
    private static readonly AccessTools.FieldRef<BotEntityMovement,    Path>     currentPath        = AccessTools.FieldRefAccess<BotEntityMovement, Path>( "currentPath" ) ;
    private static readonly AccessTools.FieldRef<BotEntityMovement,    Path>     lastAssignedPath   = AccessTools.FieldRefAccess<BotEntityMovement, Path>( "lastAssignedPath" ) ;
    private static readonly AccessTools.FieldRef<BotEntityMovement,    Seeker>   seeker             = AccessTools.FieldRefAccess<BotEntityMovement, Seeker>( "seeker" ) ;
    private static readonly AccessTools.FieldRef<BotEntityMovement,    Vector3?> targetPosition     = AccessTools.FieldRefAccess<BotEntityMovement, Vector3?>( "targetPosition" ) ;
    private static readonly AccessTools.FieldRef<Seeker,               Path>     prevPath           = AccessTools.FieldRefAccess<Seeker, Path>( "prevPath" ) ;
    private static readonly AccessTools.FieldRef<SurvivorBotEntityMovement, bool>                         sprint     = AccessTools.FieldRefAccess<SurvivorBotEntityMovement, bool>( "sprint" ) ;
    private static readonly AccessTools.FieldRef<SurvivorBotEntityMovement, SurvivorBotEntityMovement.SurvivorStates> state      = AccessTools.FieldRefAccess<SurvivorBotEntityMovement, SurvivorBotEntityMovement.SurvivorStates>( "state" ) ;
    private static readonly AccessTools.FieldRef<SurvivorBotEntityMovement, float>                        stateStartTime = AccessTools.FieldRefAccess<SurvivorBotEntityMovement, float>( "stateStartTime" ) ;
    private static readonly AccessTools.FieldRef<SurvivorBotEntityMovement, bool>                         stopPath   = AccessTools.FieldRefAccess<SurvivorBotEntityMovement, bool>( "stopPath" ) ;
    private static readonly AccessTools.FieldRef<SurvivorBotEntityMovement, GameObject>                   targetGoal = AccessTools.FieldRefAccess<SurvivorBotEntityMovement, GameObject>( "targetGoal" ) ;
    /// <summary>
    /// Per-group danger flag, raised by a following member and cleared by Coordinator when the
    /// monster is in SHATTER, CONFUSE or SEARCH.
    /// </summary>
    private static readonly List<bool> CreatureSpotted = new() ;
    private static readonly List<GoalInstance> Discovered = new() ;
    /// <summary>
    /// Bot groups: the group index and member index address the parallel claim lists, and the group
    /// index addresses the CreatureSpotted and Leaders entries.
    /// </summary>
    private static readonly List<List<SurvivorController>> Investigators = new() ;
    /// <summary>
    /// Per-group count of leading members. It is raised when Coordinator makes a member IDLE and
    /// lowered when a leader is caught, flees or loses its goal, and a NONE member may lead only
    /// while it is zero.
    /// </summary>
    private static readonly List<int> Leaders = new() ;
    /// <summary>
    /// Set once a rescuer is sent to a caught survivor; only Reset clears it.
    /// </summary>
    private static bool Savior = false ;
    /// <summary>
    /// Claimed goal per member, parallel to Investigators; a goal held here is skipped by
    /// GetNearestGoalInstance for every bot.
    /// </summary>
    private static readonly List<List<GoalInstance>> TargetGoalInstances = new() ;
    private static readonly List<List<FinaleKeyInstance>> TargetFinaleKeyInstances = new() ;
  }
}
