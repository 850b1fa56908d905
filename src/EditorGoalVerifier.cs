/*
 * Checks whether the level holds more ResounderGhost than ResounderManager entities. The first
 * time it does, it marks the level complete and calls DoWin on the Voxel on the same object.
 */
using UnityEngine;
using System.Collections.Generic;

public class EditorGoalVerifier : MonoBehaviour {
	
	Voxel voxel;
	
	bool won = false;
	
	void Awake () 
	{
		voxel = GetComponent<Voxel> ();
	}
	
	// Update is called once per frame
	void Update () {
		
	}
	
	bool VerifyGoal ()
	{
		List<EntityData> reds = voxel.level.GetEntsOfType (typeof(ResounderGhost));
		List<EntityData> blues = voxel.level.GetEntsOfType (typeof(ResounderManager));
		return (reds.Count > blues.Count);
	}

	public void CheckComplete() {
		if(won) return;
		
		if (VerifyGoal ()) {
			won = true;
			voxel.level.complete = true;
			voxel.DoWin();
		}
	}
	
	void UpdateObjectivesText ()
	{
	}
	
}
