/*
 * A glass wall with empty callbacks. Unlike BigWall, it carries no Insulates tag and adds
 * DontObstructHandle.
 */
using UnityEngine;
using Utility;

[DontObstructHandle]
[Location(Position.Location.volume)]
[ObstructPlayer]
[Static]
[Layer(Position.Layer.ground)]
public class BigWallGlass : EntityController {
    public override void OnCreate(object param) {

    }

    public override void Tick() {

    }

    public override void UpdateLogic() {

    }

    public override void OnDestroy() {

    }
}
