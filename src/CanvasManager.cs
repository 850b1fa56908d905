using UnityEngine;
using System.Collections.Generic;

public class CanvasManager {

	
	private Level _level;
	
	public CanvasManager(Level level) {
		_level = level;
	}
	
	private List<EntityData> CanvasPieces() {
		return _level.GetEntsOfType(typeof(CanvasPiece));
	}
	
	
	public bool CanvasPlaced() {
		return (_level.GetEntsOfType(typeof(CanvasPiece)).Count > 0);
	}
	
	public bool CanvasOccupies(Face f) {
		List<EntityData> pieces = _level.GetEntsOfType(typeof(CanvasPiece));
		foreach (EntityData pd in pieces) {
			Face tf = pd.position.face;
			if (tf.Equals(f)) return true;
		}
		return false;
	}

	public bool GetShape (out Paper p) {
		p = new Paper();
		p.GeneratePaper();

		List<EntityData> pieces = CanvasPieces();
		foreach (EntityData ed in pieces) {

			// otherdata is a string of "x,y" of the local position of the canvaspiece within the canvas
			string[] coords = ed.otherdata.Split(new char[] {','});
			int x = int.Parse(coords[0]);
			int y = int.Parse(coords[1]);

			// set p[x][y] homogeneous value to this particular entities paper mask
			bool ishomogeneous;
			if (ed.paper.Homogeneous(out ishomogeneous)) {
				p.papermask[x,y] = ishomogeneous;
			} else {
				return false;
			}
		}

		return true;
	}
}
