using UnityEngine;



public class HitTestUtility {

    #region lineToPlaneIntersection
    /// <summary>
    /// Returns where the line from lineFrom toward lineTo meets the plane. If the line is parallel
    /// to the plane or the plane lies behind lineFrom, lineTo is returned unchanged. The far side
    /// is not limited, so sI can be greater than 1.
    /// </summary>
    public static Vector3 lineToPlaneIntersection(Vector3 pOrigin, Vector3 pn, Vector3 lineFrom, Vector3 lineTo){//from = u in http://www.gamedev.net/topic/614683-when-can-a-plane-and-a-line-intersect/
        Vector3 result;
        float sI;
        Vector3 u = lineTo - lineFrom;
        Vector3 w = lineFrom - pOrigin;
        float D = Vector3.Dot(pn, u);
        float N = -Vector3.Dot(pn, w);
        // The 0.0001 tolerance treats a direction almost parallel to the plane as parallel, which
        // avoids a huge sI from dividing by a tiny D.
        if(Mathf.Abs(D) < 0.0001f) {// segment is parallel to plane
            return lineTo;
        } else {// they are not parallel
            // compute intersect param
            sI = N / D;
            if(sI < 0){// no intersection
                return lineTo;
            }else {// they do intersect! 
                // compute segment intersect point
            }
        }
        result = lineFrom + sI * u;
        return result;
    }
    #endregion

    #region V3RayIntersectsBox
    /// <summary>
    /// Needs 8 corners: 0 to 3 form one face and 4 to 7 the opposite face, each in loop order, with
    /// corner i+4 above corner i. The box is tested as 12 triangles, so a hit behind the ray origin
    /// also counts.
    /// </summary>
    public static bool V3RayIntersectsBox(Ray ray, Vector3[] boundVertices){
        float tmpDistance;
        Vector3[] vertexToCheck = new Vector3[3];

        for(int i = 0; i<3; i++){
            vertexToCheck[i] = boundVertices[i];
        }
        if(V3RayIntersectsTriangle(ray, vertexToCheck, out tmpDistance)){
            return true;
        }

        for(int i = 0; i<3; i++){
            // This gives corners 2, 3 and 0, the other half of the quad after 0, 1, 2.
            vertexToCheck[i] = boundVertices[(i+2)%4];
        }
        if(V3RayIntersectsTriangle(ray, vertexToCheck, out tmpDistance)){
            return true;
        }

        for(int i = 0; i<3; i++){
            vertexToCheck[i] = boundVertices[i+4];
        }
        if(V3RayIntersectsTriangle(ray, vertexToCheck, out tmpDistance)){
            return true;
        }

        for(int i = 0; i<3; i++){
            vertexToCheck[i] = boundVertices[(i+2)%4+4];
        }
        if(V3RayIntersectsTriangle(ray, vertexToCheck, out tmpDistance)){
            return true;
        }

        // Each side quad i is split into two triangles joining bottom edge i to i+1 with the
        // matching top edge.
        for(int i = 0; i<4; i++){
            vertexToCheck[0] = boundVertices[i];
            vertexToCheck[1] = boundVertices[(1+i)%4];
            vertexToCheck[2] = boundVertices[4 + (i+1)%4];
            if(V3RayIntersectsTriangle(ray, vertexToCheck, out tmpDistance)){
                return true;
            }

            vertexToCheck[0] = boundVertices[4+(i+1)%4];
            vertexToCheck[1] = boundVertices[4+i];
            vertexToCheck[2] = boundVertices[i%4];
            if(V3RayIntersectsTriangle(ray, vertexToCheck, out tmpDistance)){
                return true;
            }
        }
        return false;
    }
    #endregion

    #region V3RayIntersectsTriangle
    /// <summary>
    /// This is the Möller–Trumbore test. Barycentric u and v are limited to the triangle, but
    /// distance is not checked for sign, so a triangle behind the origin still returns true with a
    /// negative distance.
    /// </summary>
    public static bool V3RayIntersectsTriangle(Ray ray, Vector3[] vertex, out float distance){
        Vector3 edge1, edge2, pvec, tvec, qvec;
        double det = 0.0;
        double invDet = 0.0;
        float u = 0f;
        float v = 0f;
    
        distance = -1f;
        // Find vectors for two edges sharing vert0
        edge1 = vertex[1] - vertex[0];
        edge2 = vertex[2] - vertex[0];

        // Begin calculating determinant - also used to calculate U parameter
        pvec = Vector3.Cross(ray.direction, edge2);

        // If determinant is near zero, ray lies in the plane of the triangle
        det = Vector3.Dot(edge1, pvec);

        // float.Epsilon is the smallest positive float, so only a determinant of exactly zero is
        // treated as parallel. Nearly parallel rays still go ahead with a very large invDet.
        if (det > -float.Epsilon && det < float.Epsilon) //Parallel to triangle
        {
            return false;
        }

        invDet = 1.0 / det;

        // Calculate distance from vert0 to ray origin
        tvec = ray.origin - vertex[0];

        // Calculate U parameter and test bound
        u = (float)(Vector3.Dot(tvec, pvec) * invDet);

        if (u < 0.0 || u > 1.0)
            return false;

        // Prepare to test V parameter
        qvec = Vector3.Cross(tvec, edge1);

        // Calculate V parameter and test bound
        v = (float)(Vector3.Dot(ray.direction, qvec) * invDet);

        if (v < 0.0 || u + v > 1.0)
            return false;

        // Calculate T, ray intersects triangle
        distance = (float)(Vector3.Dot(edge2, qvec) * invDet);

        return true;
    }
    #endregion
}
