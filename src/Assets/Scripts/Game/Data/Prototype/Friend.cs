/*
 * Pairs a uid with a Monster and a status of pending (0) or accepted (1); getInstance defaults to
 * pending, and copy duplicates all three fields.
 */
using UnityEngine;

public class Friend {

	public const int STATUS_PENDING = 0;
	public const int STATUS_ACCEPTED = 1;

	public string    uid;
	
	public Monster   monster;
	public int       status = STATUS_PENDING; // default is 0

	
	public Friend() {}
	
	public static Friend getInstance(string aUid, Monster aMonster, int aStatus = 0) {
		
		Friend instance	= new Friend();
		instance.uid	= aUid;
		instance.monster= aMonster;
		instance.status	= aStatus;
		
		return instance;
	}
	
	public override string ToString() {
		// Dereferences monster, so a Friend with a null monster throws here.
		return "[Friend] uid: " + this.uid + 
		       ", monster: " + this.monster.name + 
		       ", status: " + this.status;
	}

	public Friend copy() {
		Friend newObj	= new Friend();
		newObj.uid		= this.uid;
		newObj.monster	= this.monster;
		newObj.status	= this.status;

		return newObj;
	}

}
