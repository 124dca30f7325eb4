/*
 * Shades a solid body with a ring disc's shadow. Each material update computes a matrix that maps
 * points into the coordinates of the shadow the ring casts from the sun. It passes that matrix to
 * the shader together with the ring's inner-to-outer proportions and the shadow texture.
 */
using UnityEngine;

namespace Evrerel.StarWalk
{
    public class SolidRingSurface : SolidSurface
    {
        public Texture2D shadowTexture;

        public float maxRingRadius = 40.0f;
        public float minRingRadius = 20.0f;

        protected override void UpdateMaterial()
        {
            base.UpdateMaterial();
            Matrix4x4 shadowMatrix = CalculateCircleShadowMatrix(maxRingRadius, Vector3.zero,
                                                                 Vector3.up,
                                                                 transform.InverseTransformPoint(
                                                                     SkyCore.objects.sun.position),
                                                                 Vector3.zero, 1.0f/(float) solarObject.SurfaceRadius);
            renderer.material.SetMatrix("shadowMatrix", shadowMatrix);
            // With the defaults 20 and 40, inner is 0.5, the reciprocal term 1/(1-0.5) is 2, and
            // the third value is 41.
            float inner = minRingRadius/maxRingRadius;
            float reciprocalInnerValue = Reciprocal(1 - inner);
            Vector3 shadowValues = new Vector3(inner, reciprocalInnerValue,
                                               maxRingRadius + 1.0f);
            renderer.material.SetVector("shadowValues", shadowValues);
            renderer.material.SetTexture("shadowTexture", shadowTexture);
        }

        public static Quaternion Quaternion_LookRotation(Vector3 dir)
        {
            // A zero-length direction yields identity instead of being passed to LookRotation.
            return dir.magnitude > 0f ? Quaternion.LookRotation(dir) : Quaternion.identity;
        }

        public static Matrix4x4 CalculateCircleShadowMatrix(float occluderRadius, Vector3 occluderPosition,
                                                            Vector3 occluderUp, Vector3 lightSourcePosition,
                                                            Vector3 receiverPosition, float uniformScale)
        {
            Quaternion itsRotation = Quaternion_LookRotation(lightSourcePosition - occluderPosition);
            Vector3 localOccluderNormal = Quaternion.Inverse(itsRotation)*occluderUp;
            // Cosine between the ring normal and the direction away from the light. It flattens
            // the disc's shadow into an ellipse, which shrinks to a line when the light is edge-on
            // to the ring.
            float alignment = Vector3.Dot(localOccluderNormal, -Vector3.forward);

            Vector3 scale = new Vector3(occluderRadius, occluderRadius*alignment, 1.0f);
            Matrix4x4 shadowMatrix = Matrix4x4.identity;

            // Rolls about the light axis so the ellipse's short axis lines up with the ring normal
            // as seen from the light.
            itsRotation *= Quaternion.Euler(0.0f, 0.0f, -Mathf.Atan2(localOccluderNormal.x, localOccluderNormal.y)*Mathf.Rad2Deg);
            shadowMatrix *= Matrix4x4Extensions.Translation(receiverPosition);
            shadowMatrix *= Matrix4x4Extensions.Rotation(itsRotation);
            shadowMatrix *= Matrix4x4Extensions.Scaling(scale*uniformScale);
            // Translation, rotation and scale place the shadow ellipse; the inverse maps a point
            // into that ellipse's unit-circle coordinates.
            shadowMatrix = shadowMatrix.inverse;
            return shadowMatrix;
        }

        public static float Reciprocal(float v)
        {
            // Returns 0 instead of dividing by zero, which happens when the minimum and maximum
            // ring radii are equal.
            return v != 0.0f ? 1.0f/v : 0.0f;
        }
    }
}
