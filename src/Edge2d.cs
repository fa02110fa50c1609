using UnityEngine;

public class Edge2d {
	public Vector2 v0;
	public Vector2 v1;
	
	public Edge2d (Vector2 v0, Vector2 v1) {
		// v0 is stored as the endpoint with the larger x, ties broken by y, so the same segment
		// given in either order is stored identically.
		if ( v0.x > v1.x || ( v0.x == v1.x && v0.y > v1.y ) ) {
			this.v0 = v0;
			this.v1 = v1;
		} else {
			this.v0 = v1;
			this.v1 = v0;
		}
	}
	
	public static float cross ( Vector2 v0, Vector2 v1 ) {
		return v0.x * v1.y - v0.y * v1.x;
	}
	
	public static bool isZero ( float f ) {
		// Only values within about float.Epsilon of zero count as zero, so there is no tolerance
		// for rounding error.
		if ( f > float.Epsilon || f < -1e-45f ) {
			return false;
		}
		return true;
	}
	
	public static bool isIntersecting ( Edge2d e0, Edge2d e1 ) {
		Vector2 r = e0.v1 - e0.v0;
		Vector2 s = e1.v1 - e1.v0;
		float rXs = cross( r, s );
		float qpXr = cross ( e1.v0 - e0.v0, r );
		
		// If r x s = 0 and (q - p) x r = 0, then the two lines are collinear.
		if ( isZero( rXs ) && isZero( qpXr ) ) {
			// Collinear segments count as not intersecting, even when they overlap.
			return false;
		}
		
		// If r x s = 0 and (q - p) x r ≠ 0, then the two lines are parallel and non-intersecting.
		if ( isZero ( rXs ) && ( isZero( qpXr ) == false ) ) {
			return false;
		}
		
		float t = cross( e1.v0 - e0.v0, s ) / rXs;
		float u = cross( e1.v0 - e0.v0, r ) / rXs;
		
		// If r x s ≠ 0 and 0 ≤ t ≤ 1 and 0 ≤ u ≤ 1, the two line segments meet at the point p + t r = q + u s.
		if ( ( isZero( rXs ) == false ) && ( 0 <= t && t <= 1 ) && ( 0 <= u && u <= 1 ) ) {
			return true;
		}
		
		return false;
	}
}
