/*
 * Shared base for moving hazards on the adventure map; each concrete kind does its effect in
 * process. Awake hooks the PolyNavAgent's navigation events to the on* handlers, which forward to
 * the public callbacks only while the object is valid. Movement targets are given as ground points
 * and shifted up by half the object's height. The ground point is kept, so pause and resume can
 * stop the agent and head for the same target again. Callers drive periodCall to count down an
 * optional lifetime, and destruction removes the object from the scene's list.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public abstract class NatureObject : TriggerableObject {
	private const bool DEBUG = false;
	public enum Type {
		Unknown,
		Tornado,
		RollingRock,
		BurningFire,
		PoisonPool,
	}
	
	public delegate void OnMoveDelegate(NatureObject nobj);
	public delegate void OnArriveDelegate(NatureObject nobj);
	public delegate void OnTurningDelegate(NatureObject nobj);
	public delegate void OnCantMoveDelegate(NatureObject nobj);
	
	public OnMoveDelegate onMoveCB;
	public OnArriveDelegate onArriveCB;
	public OnTurningDelegate onTurningCB;
	public OnCantMoveDelegate onCantMoveCB;
	
	public Type type;
	
	protected PolyNavAgent _agent;
	protected AdventureScene scene;
	protected bool bMoving = false;
	
	public bool bShouldMoveRandom = true;	
	/// <summary>
	/// A value of zero or below means no limit, because periodCall only counts down while the value
	/// is positive.
	/// </summary>
	public float lifeTime = -1f;
	
	protected List<MonsterSprite> victims = new List<MonsterSprite>();
	protected Vector2 orgTargetPos = Vector2.zero;
	
	protected override void Awake() {
		base.Awake();
		_agent = GetComponent<PolyNavAgent>();
		if(_agent != null) {
			_agent.OnNavigationStarted += onMove;
			_agent.OnDestinationReached += onArrive;
			_agent.OnNavigationPointReached += onTurning;
			_agent.OnDestinationInvalid += onCantMove;
		}
		MyObject mobj = GetComponent<MyObject>();
		mobj.initSortingOrder(0);
	}
	
	public void initSortingOrder() {
		int orgOrder = 0;
		base.initSortingOrder(orgOrder);
	}
	
	public virtual void fadeOut() {
		Fade.Out(gameObject, 0.5f, delegate() {
			destroySelf(0.03f);
		});
	}

	public virtual void destroySelf(float delay = 0.03f) {
		delayProcess(delay, delegate() {
			scene.removeNatureObject(this);
			StopAllCoroutines();
			Destroy(gameObject);
		});
	}

	public virtual void setSpeed(float speed) {
		if(isValid && _agent != null) {
			_agent.maxSpeed = speed;
		}
	}
	
	public virtual void setPosition(Vector2 pos) {
		Vector2 size = getSize();
		transform.position = pos + new Vector2(0f, size.y / 2f);
		initSortingOrder();
	}
	
	public virtual void moveRandom(float maxDistance = 0.5f) {
		if(isValid && bShouldMoveRandom) {
			Vector2 bottomPos = getCenterBottomPos();
			Vector2 toPos = Vector2.zero;
			
			// The target is a random point in a square around the current center bottom; with
			// maxDistance 0.5 it lies up to 0.5 units away on each axis.
			float dx = MyUtils.randomWithin(- maxDistance, maxDistance);
			float dy = MyUtils.randomWithin(- maxDistance, maxDistance);
			toPos.x = bottomPos.x + dx;
			toPos.y = bottomPos.y + dy;
			moveTo(toPos);
		}
	}
	
	public virtual bool moveTo(Vector2 endPos) {
		if(isValid) {
			PolyNavAgent agent = GetComponent<PolyNavAgent>();
			if(agent != null) {
				agent.Stop();
				Vector2 size = getSize();
				Vector2 myEndPos = endPos + new Vector2(0f, size.y / 2f);
				
				// State changes only when a path is accepted. On refusal, bMoving and the stored
				// target keep their old values and false is returned.
				if(agent.SetDestination(myEndPos)) {
					bMoving = true;
					orgTargetPos = endPos;
					return true;
				}
			}
		}
		return false;
	}
	
	#region Navigation Callback Implementation
	protected virtual void onMove() {
		if(isValid && onMoveCB != null) {
			onMoveCB(this);
		}
	}
	
	protected virtual void onArrive() {
		if(isValid) {
			bMoving = false;
			initSortingOrder();
			if(onArriveCB != null) {
				onArriveCB(this);
			}
		}
	}
	
	protected virtual void onTurning(Vector2 pos) {
		if(isValid && onTurningCB != null) {
			onTurningCB(this);
		}
	}
	
	protected virtual void onCantMove() {
		if(isValid) {
			logWarning("can't move...");
			stop();
			if(onCantMoveCB != null) {
				onCantMoveCB(this);
			}
		}
	}
	#endregion ----------------- Navigation Callback Implementation
	
	public virtual void stop() {
		if(_agent != null) {
			_agent.Stop();
		}
	}
	
	public virtual void resumeMove() {
		moveTo(orgTargetPos);
	}
	
	#region Abstract Methods Implementation
	protected override void OnTrigger (GameObject trigger) {
		MonsterSprite ms = trigger.GetComponent<MonsterSprite>();
		// A monster already marked bTriggeredNature, a boss, or one that can't act is ignored, so
		// process sees only eligible monsters.
		if(ms != null && ms.isValid && ms.isActionable && !ms.bTriggeredNature && !ms.dataobj.isBoss()) {
			process(ms);
		}
	}
	
	public abstract void process(MonsterSprite ms);
	#endregion ---------------------- Abstract Methods Implementation
	
	public virtual void periodCall(float interval) {
		#region LifeTime
		if(lifeTime > 0) {
			lifeTime -= interval;
			// Example: lifeTime 1 with interval 0.25 reaches zero on the fourth call, which
			// schedules destroySelf.
			if(lifeTime <= 0f) {
				log("life time has reached. destroy self...");
				destroySelf();
			}
		}
		#endregion ----------------- LifeTime
	}
	
	public virtual void pause() {
		stop();
	}
	
	public virtual void resume() {
		resumeMove();
	}
}
