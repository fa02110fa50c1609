/*
 * Unity 4x4 transform math: rotating while keeping position, affine products, rounded products,
 * and splitting a matrix into translation, rotation and scale. GetTRS relies on GetTRSS, which
 * normalizes the bottom row, removes the translation and passes the linear part to
 * QRDecomposition. QRDecomposition builds Householder reflections with GetLowerMatrix and
 * GetHouseholderTransformation. Its orthogonal factor becomes a quaternion through
 * getQuaternionFromTransformMatrix. There is no shared state; every method is static.
 */
using UnityEngine;

public class Matrix4x4Utility
{
	public Matrix4x4Utility ()
	{
	}
	
	/// <summary>
	/// The translation is saved and zeroed so the left-multiplied rotation turns only the 3x3 part,
	/// then it is restored; e.g., a matrix at (5,0,0) turned 90 degrees about up keeps position
	/// (5,0,0).
	/// </summary>
	public static Matrix4x4 rotate(Matrix4x4 m1, Vector3 axis, float degree) {
		Matrix4x4 matrix = copy(m1);
		
		Vector3 v = new Vector3(matrix.m03, matrix.m13, matrix.m23);
		matrix.m03 = matrix.m13 = matrix.m23 = 0;
		matrix = Matrix4x4.TRS(Vector3.zero , Quaternion.AngleAxis(degree, axis), Vector3.one) * matrix;
		matrix.m03 = v.x;
		matrix.m13 = v.y;
		matrix.m23 = v.z;
		return matrix;
	}
	
	public static Matrix4x4 copy(Matrix4x4 m1)
	{
		Matrix4x4 ret = new Matrix4x4()
		{
			m00 = m1.m00,  m01 = m1.m01,  m02 = m1.m02,  m03 = m1.m03,
			m10 = m1.m10,  m11 = m1.m11,  m12 = m1.m12,  m13 = m1.m13,
			m20 = m1.m20,  m21 = m1.m21,  m22 = m1.m22,  m23 = m1.m23,
			m30 = m1.m30,  m31 = m1.m31,  m32 = m1.m32,  m33 = m1.m33  
		};
		
		return ret;
	}
	
	/// <summary>
	/// result must not alias m1 or m2, because later entries read the inputs after earlier entries
	/// of result are written.
	/// </summary>
	public static void combineMatrix(ref Matrix4x4 result, ref Matrix4x4 m1, ref Matrix4x4 m2)
	{
		result.m00 = m1.m00*m2.m00 + m1.m01*m2.m10 + m1.m02*m2.m20;
		result.m01 = m1.m00*m2.m01 + m1.m01*m2.m11 + m1.m02*m2.m21;
		result.m02 = m1.m00*m2.m02 + m1.m01*m2.m12 + m1.m02*m2.m22;

		result.m10 = m1.m10*m2.m00 + m1.m11*m2.m10 + m1.m12*m2.m20;
		result.m11 = m1.m10*m2.m01 + m1.m11*m2.m11 + m1.m12*m2.m21;
		result.m12 = m1.m10*m2.m02 + m1.m11*m2.m12 + m1.m12*m2.m22;

		result.m20 = m1.m20*m2.m00 + m1.m21*m2.m10 + m1.m22*m2.m20;
		result.m21 = m1.m20*m2.m01 + m1.m21*m2.m11 + m1.m22*m2.m21;
		result.m22 = m1.m20*m2.m02 + m1.m21*m2.m12 + m1.m22*m2.m22;

		Vector3 translate = new Vector3(m2.m03, m2.m13, m2.m23);
		translate = m1.MultiplyPoint3x4(translate);
		
		result.m30 = 0;
		result.m31 = 0;
		result.m32 = 0;
		result.m33 = 1;

		result.m03 = translate.x;
		result.m13 = translate.y;
		result.m23 = translate.z;		
	}
	
	/// <summary>
	/// Multiplies only the 3x3 parts, carries m2's translation through m1 and forces the bottom row
	/// to 0,0,0,1; e.g., pure translations (1,0,0) then (0,2,0) give (1,2,0).
	/// </summary>
	public static Matrix4x4 combineMatrix(Matrix4x4 m1, Matrix4x4 m2)
	{
		Matrix4x4 result = new Matrix4x4();
		
	    result.m00 = m1.m00*m2.m00 + m1.m01*m2.m10 + m1.m02*m2.m20;
	    result.m01 = m1.m00*m2.m01 + m1.m01*m2.m11 + m1.m02*m2.m21;
	    result.m02 = m1.m00*m2.m02 + m1.m01*m2.m12 + m1.m02*m2.m22;

	    result.m10 = m1.m10*m2.m00 + m1.m11*m2.m10 + m1.m12*m2.m20;
	    result.m11 = m1.m10*m2.m01 + m1.m11*m2.m11 + m1.m12*m2.m21;
	    result.m12 = m1.m10*m2.m02 + m1.m11*m2.m12 + m1.m12*m2.m22;

	    result.m20 = m1.m20*m2.m00 + m1.m21*m2.m10 + m1.m22*m2.m20;
	    result.m21 = m1.m20*m2.m01 + m1.m21*m2.m11 + m1.m22*m2.m21;
	    result.m22 = m1.m20*m2.m02 + m1.m21*m2.m12 + m1.m22*m2.m22;
		
		Vector3 translate = new Vector3(m2.m03, m2.m13, m2.m23);
		translate = m1.MultiplyPoint3x4(translate);
		
		result.m30 = 0;
		result.m31 = 0;
		result.m32 = 0;
		result.m33 = 1;
		
		result.m03 = translate.x;
		result.m13 = translate.y;
		result.m23 = translate.z;

		return result;
	}
	
	/// <summary>
	/// Each entry is summed in double and then rounded, so 0.99999997 at six places becomes 1; a
	/// decimalPlaces value outside 0 to 15 makes Math.Round throw.
	/// </summary>
	public static Matrix4x4 multiplyMatrixWithRound(Matrix4x4 m1, Matrix4x4 m2, int decimalPlaces = 6)
    {
        Matrix4x4 result;

        result = new Matrix4x4 ();

        for(int i=0;i<4;i++) 
        {
            for(int j=0;j<4;j++) 
            {
                double tmp = 0.0f;
                for(int k=0;k<4;k++) 
				{
                    tmp += m1[i, k] * m2[k, j];
                }
				result[i, j] = (float)System.Math.Round(tmp, decimalPlaces);
            }
        }

        return result;
    }

    public static Quaternion getQuaternionFromTransformMatrix(Matrix4x4 m)
    {
        return Quaternion.LookRotation(m.GetColumn(2),m.GetColumn(1));
    }

    public static bool GetTRSS(Matrix4x4 m, out Vector3 t, out Quaternion r, out Matrix4x4 scaleShear)
    {
        t = Vector3.zero;
        r = Quaternion.identity;
        scaleShear = Matrix4x4.identity;

        // Translation
        for(int i=0;i<3;i++) if(m[3,i] != 0.0f) return false;
        if(m[3,3] == 0.0f) return false; 
        if(m[3,3] != 1.0f)
        {
            // Scaling every entry by 1/w makes w equal 1; e.g., w = 2 turns column (4,0,0,2) into
            // translation (2,0,0).
            float factor = 1.0f / m[3,3];
            for(int i=0;i<4;i++) for(int j=0;j<4;j++) m[i,j] = m[i,j] * factor;
        }
        t = m.GetColumn(3);
        // Clearing column 3 leaves only the linear part for the QR step; m is a struct copy, so
        // the caller's matrix is unchanged.
        m.SetColumn(3, Vector4.zero); 
        m[3,3] = 1.0f;

        // Rotation and Scale/Shear
        Matrix4x4 Q;
        if(!QRDecomposition(m, out Q, out scaleShear)) return false;
        r = getQuaternionFromTransformMatrix(Q);

        return true;
    }

	public static bool GetTRS (Matrix4x4 m, out Vector3 t, out Quaternion r, out Vector3 s)
	{
		t = Vector3.zero;
		r = Quaternion.identity;
		s = Vector3.one;

		Matrix4x4 scaleShear;
        
		if(!GetTRSS(m, out t, out r, out scaleShear)) return false;

		// Only the diagonal of R becomes scale; the shear terms above it are discarded.
		s.x = scaleShear[0,0];
		s.y = scaleShear[1,1];
		s.z = scaleShear[2,2];

        return true;
    }

    public static bool QRDecomposition(Matrix4x4 m, out Matrix4x4 q, out Matrix4x4 r)
    {
        // According to http://en.wikipedia.org/wiki/QR_decomposition
        // - Assumes mat3x3
        // - Assumes column vectors
        // - Uses Householder transformation to produce Rk matrices

        Matrix4x4[] R = new Matrix4x4[3];
        Matrix4x4 M = m;
        try
        {
            // Compute R (via m)
            {
                Vector4 x, u, e;
                float a;

                // Each pass reflects column d, taken from row d down, onto axis d: u holds that
                // column's length a, and with x the unit vector of e - u, I - 2xx^T sends e to u;
                // e.g., column (0,3,4) at d = 0 maps to (5,0,0).
                for(int d=0 ; d<3 ; d++)
                {
                    M = GetLowerMatrix(M, d);
                    e = M.GetColumn(d);
                    a = e.magnitude;
                    u = Vector4.zero; 
                    u[d] = a;
                    x = e - u;
                    x = x.normalized;
                    R[d] = GetHouseholderTransformation(x);
                    M = R[d] * M;
                }
            }

            // Compute Q
            q = R[0];
            // The product R2 R1 R0 applied to m is upper triangular; its transpose is Q, so m = Q
            // R.
            for(int i=1 ; i<3 ; i++)
                q = R[i] * q;

            // Compute R
            r = q * m;

            // Transpose Q
            q = q.transpose;

            // - Fix sign of Q and R if determinant of Q is negative
            if(q.determinant < 0.0f)
            {
                // A negative determinant marks a reflection; negating both 3x3 blocks keeps their
                // product unchanged and makes Q a proper rotation for LookRotation.
                for(int i=0;i<3;i++)
                    for(int j=0;j<3;j++)
                    {
                        q[i, j] = -q[i, j];
                        r[i, j] = -r[i, j];
                    }
            }
        }
        catch
        {
            q = Matrix4x4.identity;
            r = Matrix4x4.identity;
            return false;
        }
        return true;
    }

    /// <summary>
    /// Identity outside rows and columns d onward keeps the already-reduced columns out of the next
    /// reflection.
    /// </summary>
    private static Matrix4x4 GetLowerMatrix(Matrix4x4 x, int d)
    {
        Matrix4x4 result = Matrix4x4.identity;
        for(int i=d ; i<4 ; i++)
            for(int j=d ; j<4 ; j++)
            {
                result[i, j] = x[i, j];
            }
        return result;
    }

    /// <summary>
    /// I - 2uu^T mirrors across the plane normal to a unit u; a zero u, which comes from an already
    /// aligned column, gives identity.
    /// </summary>
    private static Matrix4x4 GetHouseholderTransformation(Vector4 u)
    {
        Matrix4x4 result = Matrix4x4.identity;
        for(int i=0 ; i<4 ; i++)
            for(int j=0 ; j<4 ; j++)
            {
                result[i, j] -= 2 * u[i] * u[j];
            }
        return result;
    }
	
	public static string ToStringMatrix4x4( Matrix4x4 matrix)
	{
		// The placeholders cover only the top three rows, so the bottom-row arguments do not
		// appear in the text.
		return string.Format("{0},{1},{2},{3}\n{4},{5},{6},{7}\n{8},{9},{10},{11}",
			matrix.m00,
			matrix.m01,
			matrix.m02,
			matrix.m03,
			
			matrix.m10,
			matrix.m11,
			matrix.m12,
			matrix.m13,
			
			matrix.m20,
			matrix.m21,
			matrix.m22,
			matrix.m23,
			
			matrix.m30,
			matrix.m31,
			matrix.m32,
			matrix.m33
			);
	}
	
}
