/*
 * Only attributes give this entity its effect; all its callbacks are empty. Ball.TryPush continues
 * past types for which Entity.CanPushThrough holds.
 */
using UnityEngine;
using Utility;

[DontObstructHandle]
[Static]
[Transparent]
[Location(Position.Location.volume)]
[Layer(Position.Layer.ground)]
[CanPushThrough]
public class BallSlot : EntityController {
    public override void OnCreate(object param) {

    }

    public override void Tick() {

    }

    public override void UpdateLogic() {

    }

    public override void OnDestroy() {

    }
}
