/*
 * Converts hue, saturation and lightness to an opaque Unity Color, with the hue reduced modulo 1
 * first.
 */
using UnityEngine;

public class HSLColor {

	public HSLColor () {
	
	}

	public static Color From(double h, double sl, double l) {
	
		h %= 1;
		
		double R = l;
		double B = l;
		double G = l;
		
		double V;
		// V becomes the largest output channel and m the smallest; lightness 0 makes V 0, so all
		// channels stay at 0.
		V = (l <= 0.5) ? (l * (1.0 + sl)) : (l + sl - l * sl);
		
		if (V > 0)
		{
			double m = l + l - V; //calculate m by using sl      
			double sv = (V - m) / V; //calculate sv       
			h = h * 6.0; //convert to the hexagon region     
			int sextant = (int) h;
			double fract = h - sextant;
			double vsf = V * sv * fract;
			double mid1 = m + vsf;
			double mid2 = V - vsf;
			// The sextant picks which channel holds V, which holds m and which ramps between them:
			// h 0.5, s 1, l 0.5 give V 1, m 0, sextant 3 and fract 0, so R 0, G 1, B 1.
			switch (sextant)
			{
			case 0:
				R = V;
				G = mid1;
				B = m;
				break;
			case 1:
				R = mid2;
				G = V;
				B = m;
				break;
			case 2:
				R = m;
				G = V;
				B = mid1;
				break;
			case 3:
				R = m;
				G = mid2;
				B = V;
				break;
			case 4:
				R = mid1;
				G = m;
				B = V;
				break;
			case 5:
				R = V;
				G = m;
				B = mid2;
				break;
			}
		}
		return new Color ((float)R, (float)G, (float)B);
	}

}
