/*
 * Evaluates a cubic Bezier curve at even steps of arc length. The constructor stores the curve in
 * polynomial form, samples it every precision step and records the running chord length. point(t)
 * maps a fraction of the total length to a curve parameter, by binary search over that table and
 * linear interpolation, and then evaluates the polynomial.
 */
using UnityEngine;


	public class LTBezier
	{
		
		public float length;
		private Vector3 a;
		private Vector3 aa;
		private Vector3 bb;
		private Vector3 cc;
		private float len;
		
		private float[] arcLengths;
		
		
		public LTBezier (Vector3 a, Vector3 b, Vector3 c, Vector3 d, float precision)
		{
			this.a = a;
			// Power-basis coefficients, so that B(t) = aa·t³ + bb·t² + cc·t + a, expanded from
			// control points a, b, c, d.
			this.aa = -a + 3.0f * (b - c) + d;
			this.bb = 3.0f * (a + c) - 6.0f * b;
			this.cc = 3.0f * (b - a);
			// For example, precision 0.25 gives len 4 and five table entries, for t = 0, 0.25,
			// 0.5, 0.75 and 1.
			this.len = (1.0f / precision);
			
			arcLengths = new float[(int)(this.len) + 1];
			arcLengths[0] = 0.0f;
			
			Vector3 ov = a;
			Vector3 v;
			float clen = 0.0f;
			for(int i=1; i<=this.len; i++){
				v = bezierPoint(i * precision);
				clen += (ov - v).magnitude;
				this.arcLengths[i] = clen;
				ov = v;
			}
			this.length = clen;
			
		}
		
		
		private float map(float u){
			float targetLength = u * this.arcLengths[(int)(this.len)];
			int low = 0;
			int high = (int)len;
			int index = 0;
			while(low < high){
				index = low + (int)((high - low) / 2f);
				
				float sample = this.arcLengths[index];
				if(sample < targetLength){
					low = index + 1;
				}else{
					high = index;
				}
				
			}
			
			// The search ends at the first sample not below the target. Stepping back makes index
			// the last sample at or before it.
			if( this.arcLengths[index] > targetLength){
				index--;
			}
			
			if(index < 0){
				index = 0;
			}
			
			float lengthBefore = this.arcLengths[index];
			if(lengthBefore == targetLength){
				return index / len;
			}else{
				// Worked example with table [0,1,2,3,4] and target 2.5: index is 2, so the result
				// is (2 + 0.5/1)/4 = 0.625.
				return (index + (targetLength - lengthBefore) / (this.arcLengths[index + 1] - lengthBefore)) / len;
			}
		}

		private Vector3 bezierPoint(float t){
			// Horner form of the cubic.
			return ((aa * t + bb) * t + cc) * t + a;
		}
		public Vector3 point (float t)
		{
			return this.bezierPoint(this.map(t));
		}
		
	}
