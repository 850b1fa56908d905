/*
 * Shows otherdata as hint text on the shared "helptext" object while the player is on this face.
 * The text fades in when a move ends here and fades out when a move leaves.
 */
using UnityEngine;
using Utility;

[OccupiesWholeFace]
[Location(Position.Location.face)]
[Layer(Position.Layer.ground)]
public class Help : EntityController {
    GameObject helptext;
    public override void OnCreate(object param) {
        // Outside the editor, everything after the first '|' is dropped, so "Push the ball|note"
        // shows only "Push the ball".
        if (!Application.isEditor) {
            string[] splits = data.otherdata.Split('|');
            if (splits.Length > 1) {
                data.otherdata = splits[0];
            }
        }
        helptext = GameObject.Find("helptext");
        EntityData player = level.GetPlayer();

        // The text also shows at once if the player starts on this face.
        if (player.position.face.Equals(data.position.face)) {
            ShowText();
        }
    }

    public override void Tick() {

    }

    public override void UpdateLogic() {

    }

    public override void OnDestroy() {

    }

    public override void OnPlayerMove(Face oldface, Face newface) {
        if (oldface.Equals(data.position.face)) {
            iTween.ColorTo(helptext, Color.clear, 0.2f);
        }
    }
    public override void OnPlayerMoveFinished(Face oldface, Face newface) {
        if (newface.Equals(data.position.face)) {
            ShowText();
        }
    }

    void ShowText() {
        SoundEffectManager.PlayExact(SoundEffectManager.Sample.helpoff);
        helptext.renderer.enabled = true;
        // The text starts clear, so ColorTo fades it to white over 0.2 s. Empty otherdata shows
        // "Placeholder Text".
        helptext.renderer.material.color = Color.clear;
        string txt = data.otherdata == "" ? "Placeholder Text" : data.otherdata;
        helptext.GetComponent<TextMesh>().text = txt;
        iTween.ColorTo(helptext, Color.white, 0.2f);
    }
}
