/*
 * Three editor markers each copy their transform position into the level's camera config every
 * frame: OrbitCenter writes orbitcenter, and Rail0Target and Rail1Target write railpos0 and
 * railpos1. Because the copy runs in Update, moving a marker changes the camera point on the next
 * frame. When selected, each marker draws a wire sphere of radius 0.25, but only for the camera
 * modes that use its point.
 */
using UnityEngine;

public class OrbitCenter : MonoBehaviour {
    public Voxel voxel;
    void OnDrawGizmosSelected() {
        // Default mode shows every marker, so all camera points stay visible in the editor.
        if (voxel.level.cameraconfig.cameramode == CameraConfig.CameraMode.Orbit_Follow || voxel.level.cameraconfig.cameramode == CameraConfig.CameraMode.Default) {
            Gizmos.DrawWireSphere(transform.position, 0.25f);
        }
    }

    void Start () {
	}

    void Update() {
        voxel.level.cameraconfig.orbitcenter = transform.position;
    }
}

public class Rail0Target : MonoBehaviour {
    public Voxel voxel;
    public Rail1Target other;
    void OnDrawGizmosSelected() {
        if (voxel.level.cameraconfig.cameramode == CameraConfig.CameraMode.Rail_Follow || voxel.level.cameraconfig.cameramode == CameraConfig.CameraMode.Cylinder_Follow || voxel.level.cameraconfig.cameramode == CameraConfig.CameraMode.Default) {
            Gizmos.DrawWireSphere(transform.position, 0.25f);
            // The line to the linked Rail1Target shows the rail segment that the two points span.
            Gizmos.DrawLine(transform.position, other.transform.position);
        }
    }

    void Start () {
	}

    void Update() {
        voxel.level.cameraconfig.railpos0 = transform.position;
    }
}

public class Rail1Target : MonoBehaviour {
    public Voxel voxel;
    void OnDrawGizmosSelected() {
        if (voxel.level.cameraconfig.cameramode == CameraConfig.CameraMode.Rail_Follow || voxel.level.cameraconfig.cameramode == CameraConfig.CameraMode.Cylinder_Follow || voxel.level.cameraconfig.cameramode == CameraConfig.CameraMode.Default) {
            Gizmos.DrawWireSphere(transform.position, 0.25f);
        }
    }

    void Start () {
	}

    void Update() {
        voxel.level.cameraconfig.railpos1 = transform.position;
    }
}
