/*
 * A pushable ball moves one cell per push, then falls along gravity until something blocks it.
 * TryPush checks the cell ahead and first pushes any pushable entities in it. It then moves the
 * ball and calls TryDrop. Both take a mock flag: with it set they only update data.position, so
 * the same logic runs as a dry run. Tweens are chained through animationlength, which is the delay
 * for the next tween and grows by each tween's time. Tick fades a second material toward
 * half-transparent black while something on layers 8 or 14 lies between the camera and the ball.
 */
using UnityEngine;
using System.Collections.Generic;
using Utility;

[UpdateOnModifyVoxels]
[ObstructPlayer]
[DontObstructHandle]
[Location(Position.Location.volume)]
[Layer(Position.Layer.ground)]
[Pushable]
[Freezable]
public class Ball : EntityController {
    const float fallspeed = 1f;
    Triple.Direction _gravitydirection;
	
    float animationlength;

    public override void OnCreate(object param) {

    }

    public override void Tick() {
        if (data == null || data.entity == null) { return; }
        GameObject obj = data.entity.gameObject;
        Camera cam = Camera.mainCamera;

        Vector3 diff = obj.transform.position - cam.transform.position;
		Ray ray = new Ray(cam.transform.position, diff);
        float camdist = diff.magnitude;
        bool drawban = true;
        RaycastHit rayhit;
        // The ray stops 0.5 short of the ball, so a hit counts only if it lies in front of the
        // ball.
        if (Physics.Raycast(ray, out rayhit, camdist - 0.5f, (1 << 8) | (1 << 14))) {
			drawban = false;
		}
        Material mat = obj.renderer.materials[1];
        Color curr = mat.GetColor("_Color");
        Color col;
        if (drawban) {
            col = Color.clear;
        } else {
            Debug.DrawRay(rayhit.point, rayhit.normal, Color.cyan);
            col = new Color(0,0,0,0.5f);
        }
        // At 60 fps the factor is about 0.067, so each frame closes roughly 7% of the gap to the
        // target color.
        curr = Color.Lerp(curr, col, Time.deltaTime * 4f);
        mat.SetColor("_Color", curr);
	}

	public override void UpdateLogic() {

	}

    /// <summary>
    /// This scans at most 100 cells along gravity. It stops at the first cell that is solid, that
    /// lies outside an incubator while the level is frozen, or that holds an obstructing entity;
    /// lastfree is the cell before that one. It returns false for MAX or when the very first cell
    /// is blocked (i stays 0).
    /// </summary>
    bool TryDrop(Triple.Direction gravity, bool mock) {
        if (gravity == Triple.Direction.MAX) { return false; }
        Triple start = data.position.volume.location;
        Triple dir = gravity.ToTriple();
        Triple curr = start;
        Triple lastfree = start;
        bool broken = false;
        int i = 0;
        for (; i < 100; i++) {
            curr += dir;
            if (voxel.level.HasPoint(curr)) {
                broken = true;
                break;
            }

            if (level.frozen && !level.IncubatorAt(curr)) {
                broken = true;
                break;
            }
            List<EntityData> ents = voxel.level.GetEntsOverlappingVolume(curr);
            foreach (EntityData ent in ents) {
                if (Entity.ObstructsPlayer(ent.type)) {
                    broken = true;
                    break;
                }
            }

            // The break above only leaves the foreach, so this one ends the scan.
            if (broken) { break; }
            lastfree = curr;
        }

        // If nothing blocks the ball within 100 cells, it falls out. A mock call parks it at
        // FarAway; a real call tweens it 10 cells out and calls DoFail.
        if (!broken) {
            if (mock) {
                data.position = new Position(Triple.FarAway);
            } else {
                // The sqrt(10) matches the 10-cell target on the next line, the same rule used for
                // ordinary drops.
                float time = Player.fliptime * Mathf.Sqrt(10f) * 0.25f;
                Triple target = start + 10 * gravity.ToTriple();
                AddDeathAnim(target, time);
                parent.voxel.DoFail();
            }
            return true;
        } else if (i == 0) {
            return false;
        } else {
            Triple end = data.position.volume.location;
            Triple target = lastfree;
            // For a 4-cell drop with ManhattanSize 4, the time is fliptime*2*0.25 = fliptime/2.
            float time = Player.fliptime * Mathf.Sqrt((target-end).ManhattanSize()) * 0.25f;
            data.position = new Position(target, data.position.layer);
            if (!mock) {
                AddAnim(lastfree, time, iTween.EaseType.easeInQuad, "", "HitSound");
            }
            return true;
        }
    }

    /// <summary>
    /// This stops all tweens and resets the chain to a base delay of a quarter flip before the next
    /// queued tween.
    /// </summary>
    public void ResetAnimation() {
        iTween.Stop(parent.gameObject);
        animationlength = Player.fliptime / 4f;
        UpdatePosition();
    }

    /// <summary>
    /// This only raises the delay, never lowers it.
    /// </summary>
    public void AddAnimDelay(float mintime) {
        if (animationlength < mintime) {
            animationlength = mintime;
        }
    }

    /// <summary>
    /// The move and the shrink to zero start after the same delay and run in parallel, so the chain
    /// grows only once.
    /// </summary>
    void AddDeathAnim(Triple target, float time) {
        // move the box
        var toArgs = iTween.Hash("position", target.ToVector() * VoxelRenderer.edgesize,
                           "time", time,
                           "delay", animationlength);
        toArgs.Add("easetype", iTween.EaseType.easeOutQuad);
        iTween.MoveTo(parent.gameObject, toArgs);

        toArgs = iTween.Hash("scale", Vector3.zero,
                           "time", time,
                           "delay", animationlength);
        toArgs.Add("easetype", iTween.EaseType.easeOutQuad);
        iTween.ScaleTo(parent.gameObject, toArgs);

        animationlength += time;
    }

    void AddAnim(Triple target, float time, string startsound, string endsound) {
        AddAnim(target, time, iTween.EaseType.easeOutQuad, startsound, endsound);
    }

    /// <summary>
    /// An empty sound name adds no callback; iTween sends a non-empty name as a message to
    /// parent.gameObject.
    /// </summary>
    void AddAnim(Triple target, float time, iTween.EaseType easetype, string startsound, string endsound) {
        // ...move the box
        var toArgs = iTween.Hash("position", target.ToVector() * VoxelRenderer.edgesize,
                                 "time", time,
                                 "delay", animationlength,
                                 "easetype", easetype);
        // ...and play the sound (i realize this is a little confused: the player has the really complex
        // sound handling system that other objects use to delay their sounds, but since player's done
        // you can just add sounds directly to this thing, despite its being a box)
        if (startsound != string.Empty){ 
            toArgs.Add("onstarttarget", parent.gameObject);
		    toArgs.Add("onstart", startsound);
        }
        if (endsound != string.Empty){
            toArgs.Add("oncompletetarget", parent.gameObject);
		    toArgs.Add("oncomplete", endsound);
        }
		// tell the box to move, and add up the animation times
        iTween.MoveTo(parent.gameObject, toArgs);   
		animationlength += time;
    }

    /// <summary>
    /// When frozen, both the start cell and the target cell must be incubator cells.
    /// </summary>
    public bool TryPush(Triple.Direction dir, Triple.Direction gravity, bool mock) {
        Triple start = data.position.volume.location;
        Triple forward = start + dir.ToTriple();
        if (voxel.level.HasPoint(forward)) {
            return false;
        }
        if (voxel.level.frozen) {
            if (!level.IncubatorAt(start)) { return false; }
            if (!level.IncubatorAt(forward)) { return false; }
        }
        List<EntityData> forwardents = voxel.level.GetEntsOverlappingVolume(forward);
        bool okay = true;
        if (forwardents.Count > 0) {
            foreach (EntityData ed in forwardents) {
                if (Entity.IsPushable(ed.type)) {
                    // Every pushable entity is cast to Ball. Once okay is false, && skips any
                    // further recursive pushes.
                    okay = okay && ((Ball)ed.entity.controller).TryPush(dir, gravity, mock);
                } else if (Entity.CanPushThrough(ed.type)) {
                    continue;
                } else {
                    okay = false;
                    break;
                }
            }
        }
        if (okay) {
            data.position = new Position(forward);
            if (!mock) { AddAnim(data.position.volume.location, Player.fliptime / 2f, "PushSound", ""); }
            // The drop is queued after the half-flip push tween, and its result is ignored.
            TryDrop(gravity, mock);
            return true;
        } else {
            return false;
        }
    }

    public override void UpdatePosition() {
        base.UpdatePosition();
    }

    public override void OnDestroy() {

    }
}
