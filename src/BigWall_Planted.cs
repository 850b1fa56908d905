/*
 * A planted wall that differs from BigWall by having no Static tag and by an optional grow
 * animation.
 */
using UnityEngine;
using Utility;

[ObstructPlayer]
[Layer(Position.Layer.ground)]
[Insulates]
[Location(Position.Location.volume)]
public class BigWall_Planted : EntityController {
    public override void OnCreate(object param) {
        // Only the string "growanim" scales the wall up from zero over half a flip; any other
        // param leaves it unanimated.
        if (param as string == "growanim") {
            iTween.ScaleFrom(Parent.gameObject, Vector3.zero, Player.fliptime/2f);
        }
    }

    public override void Tick() {

    }

    public override void UpdateLogic() {

    }

    public override void OnDestroy() {

    }
}
