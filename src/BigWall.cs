/*
 * A static volume wall with empty callbacks; its effect comes only from its attributes.
 */
using UnityEngine;
using Utility;

[Layer(Position.Layer.ground)]
[Static]
[ObstructPlayer]
[Location(Position.Location.volume)]
[Insulates]
public class BigWall : EntityController {
    public override void OnCreate(object param) {
    }

    public override void Tick() {

    }

    public override void UpdateLogic() {

    }

    public override void OnDestroy() {

    }
}
