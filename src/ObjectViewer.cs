/*
 * Computes the view of a sphere of radius ColliderRadius placed CameraDistance ahead of a camera
 * at the origin. Input handlers only store touch positions, deltas, and pinch and wheel targets.
 * Update turns these each frame into a zoom factor (userTan) and a rotation (userRotation) applied
 * on top of baseRotation. Zoom eases toward targetTan with a rubber-band overshoot past MinUserTan
 * and MaxUserTan. Rotation follows a drag on the sphere freely, or as yaw about Axis with clamped
 * pitch when Axis is set, and keeps inertia after release. AnimatedRotation and AnimatedZoom run
 * timed transitions that block or absorb the matching input.
 */
using System;
using UnityEngine;
using Evrerel.Lib;

public class ObjectViewer
{
    /// <summary>
    /// Full angle in degrees from the half-angle tangent; baseFov 45 with userTan 2 gives tan 0.828
    /// and about 79 degrees, so a larger userTan widens the view.
    /// </summary>
    public double FieldOfView
    {
        get { return Math.Atan(Tan) * 2.0 * 180.0 / Math.PI; }
    }
    public double Tan
    {
        get { return Math.Tan(baseFov / 2.0 * Math.PI / 180.0) * userTan; }
    }
    public double UserTan
    {
        get { return userTan; }
        // Setting both makes the new zoom stick instead of easing back to the old target.
        set { this.userTan = this.targetTan = value; }
    }

    public double baseFov = 45.0;
    private double userTan = 1.0;
    public double baseSpeed;

    public QuaternionD baseRotation = QuaternionD.identity;
    public QuaternionD userRotation = QuaternionD.identity;
    public Vector3D? Axis = null;
    public double speedDecrease = 0.9;
    public double? MinCameraLift = null;

    public double CameraDistance = 5.0;
    public double ColliderRadius = 1.0;

    private AnimatedDouble animatedZoom = new AnimatedDouble();
    private AnimatedQuaternionD animatedRotation = new AnimatedQuaternionD();
    private double targetTan = 1.0;
    /// <summary>
    /// Scale for touch offsets in hit tests, set by OnBegin.
    /// </summary>
    private double mouseCoef = 1.0;
    /// <summary>
    /// deltaAngle holds yaw and pitch still to apply in Axis mode.
    /// </summary>
    private Vector3D mousePos = Vector3D.zero, mouseDelta = Vector3D.zero, deltaAngle = Vector3D.zero;
    /// <summary>
    /// Rotation still to apply in free mode.
    /// </summary>
    private QuaternionD deltaRotation = QuaternionD.identity;
    public double MinUserTan = 0.25;
    public double MaxUserTan = 2.5;
    private bool touched;

    private double ScreenTan
    {
        get
        {
            // In landscape Tan applies to the width, so it is scaled to the height: on 1920 by
            // 1080, 0.414 becomes 0.233.
            if (Screen.width > Screen.height) return Tan * Screen.height / Screen.width;
            return Tan;
        }
    }

    public QuaternionD Rotation
    {
        get { return userRotation * baseRotation; }
    }

    private const double RubberStep = 0.2;

    public void AnimatedRotation(QuaternionD rotation, float time)
    {
        // The target is divided by baseRotation so Rotation ends equal to rotation; the animation
        // starts from the current userRotation.
        animatedRotation.StartAnimation(rotation * QuaternionD.Inverse(baseRotation), userRotation, Curve.NonLinear, time);
    }

    public void AnimatedZoom(double tan, float time, Action onFinish)
    {
        // Widening the limits to include tan keeps the rubber clamp in Update from pulling the
        // result back, and targetTan holds the value after the animation ends.
        this.MaxUserTan = Math.Max(tan, this.MaxUserTan);
        this.MinUserTan = Math.Min(tan, this.MinUserTan);

        this.targetTan = tan;
        animatedZoom.OnFinish = () => { if(onFinish != null) onFinish(); };
        animatedZoom.StartAnimation(tan, userTan, Curve.NonLinear, time);
    }

    public void AnimatedRotationAndZoom(QuaternionD rotation, double tan, float time, Action onFinish)
    {
        AnimatedRotation(rotation, time);
        AnimatedZoom(tan, time, onFinish);
    }

    public void AnimatedReset(bool withRotation, Action onFinish)
    {
        mouseDelta = deltaAngle = Vector3D.zero;
        deltaRotation = QuaternionD.identity;
        float durationZoom = CalcTime(1.0), durationRotation = 0;
        if(withRotation)
        {
            // Both parts get the longer duration so they finish together.
            durationRotation = Mathf.Max(CalcTime(this.baseRotation), CalcTime(1.0));
            animatedRotation.StartAnimation(QuaternionD.identity, userRotation, Curve.NonLinear, durationRotation);
        }
        AnimatedZoom(1.0, Mathf.Max(durationZoom, durationRotation), onFinish);
    }

    public float CalcTime(QuaternionD rot)
    {
        return (float)Math.Sqrt(MathEx.toPI(QuaternionD.Angle(rot, this.Rotation)) / Math.PI);
    }

    /// <summary>
    /// Square root of the share of the zoom span still to cover, the span being at least 0.5; only
    /// one ratio is positive. userTan 2.5 toward 1 with MaxUserTan 2.5 gives 1.5 / 1.5, so 1; equal
    /// values give 0.
    /// </summary>
    public float CalcTime(double tan)
    {
        return (float)Math.Sqrt(Math.Max((userTan - tan) / Math.Max(0.5, MaxUserTan - tan),
                                         (tan - userTan) / Math.Max(0.5, tan - MinUserTan)));
    }

    public float CalcTime(QuaternionD rot, double tan)
    {
        return Mathf.Max(CalcTime(rot), CalcTime(tan));
    }

    public void StopAnimation()
    {
        animatedZoom.StopAnimation();
        animatedRotation.StopAnimation();
        mouseDelta = deltaAngle = Vector3D.zero;
        deltaRotation = QuaternionD.identity;
        // Freezes zoom where it is by making the current value the target.
        targetTan = userTan;
    }


    public void OnBegin(Vector2 pos)
    {
        this.touched = true;
        mouseCoef = 1;
        mousePos = pos;
        mouseDelta = deltaAngle = Vector3D.zero;
        deltaRotation = QuaternionD.identity;

        Vector3D p;
        // A touch off the sphere sets mouseCoef so its offset is scaled onto the sphere's
        // silhouette: the miss point lies in the centre's plane, where the silhouette sits
        // CameraDistance·tan(asin(R/D)) from the centre.
        if (!HitTestOnSphere(pos, out p, mouseCoef))
        {
            double targetDistance = Vector3D.Distance(p, Vector3D.forward * CameraDistance);
            double newDistance = CameraDistance * Math.Tan(Math.Asin(ColliderRadius / CameraDistance));
            mouseCoef = newDistance / targetDistance;
        }
    }

    public void OnEnd()
    {
        this.touched = false;
    }

    public void OnMove(Vector2 pos, Vector2 deltaPos)
    {
        // Ignored during a rotation animation; Update consumes and clears the stored delta.
        if(animatedRotation.Processing) return;

        this.mousePos = new Vector3D(pos.x, pos.y, 1);
        this.mouseDelta = deltaPos;
    }

    public void OnSlide(Vector2 pos, Vector2 deltaPos)
    {
        // Same handling as OnMove.
        if(animatedRotation.Processing) return;

        this.mousePos = new Vector3D(pos.x, pos.y, 1);
        this.mouseDelta = deltaPos;
    }

    public static double MaxGoodTan(double tan, double baseFov)
    {
        // Keeps a zoom factor at least 1 and no larger than the one whose field of view reaches
        // SkyViewerScript.MaxFov.
        double restrictTan1 = Math.Tan(SkyViewerScript.MaxFov / 2f * Math.PI / 180.0);
        double restrictTan2 = Math.Tan(baseFov * Math.PI / 180.0 / 2);
        return MathEx.clamp(tan, 1.0, restrictTan1 / restrictTan2);
    }
    public static double ClampedTan(double tan, double min, double max)
    {
        double t = MathEx.clamp(tan, min, max);
        // Overshoot past the range is compressed by x/(1+x): with max 2.5 a tan of 5 gives 3.75,
        // with min 0.25 a tan of 0.125 gives about 0.167; results stay within half the minimum and
        // twice the maximum.
        if(tan == t) return tan;
        else
        {
            double coef = tan / t - 1;
            double abscoef = Math.Abs(coef);
            abscoef /= 1 + abscoef;
            double nt = t * (1 + Math.Sign(coef) * abscoef);
            return MathEx.clamp(nt, min / 2, max * 2);
        }
    }


    public void OnMove2(Vector2[] pos, Vector2[] deltaPos)
    {
        if(!animatedZoom.Processing)
        {
            // Pinch: the angle between the two touches before and after the move scales targetTan,
            // so spreading the fingers lowers it and zooms in; a zero new angle is skipped. Both
            // arrays need two entries.
            double screentan = ScreenTan;
            double variationOld = Vector3D.Angle(MathEx.ScreenToWorldPoint(pos[0] - deltaPos[0], QuaternionD.identity, screentan),
                                                 MathEx.ScreenToWorldPoint(pos[1] - deltaPos[1], QuaternionD.identity, screentan));
            double variationNew = Vector3D.Angle(MathEx.ScreenToWorldPoint(pos[0], QuaternionD.identity, screentan),
                                                 MathEx.ScreenToWorldPoint(pos[1], QuaternionD.identity, screentan));
            if(variationNew > 0.0)
            {
                this.targetTan *= variationOld / variationNew;
            }
        }

        if(!animatedRotation.Processing && !Axis.HasValue)
        {
            // Twisting the two touches queues a rotation in deltaRotation, only when no Axis is
            // set.
            Vector3D v1 = (pos[0] - pos[1]).normalized;
            Vector3D v2 = (pos[0] - deltaPos[0] - pos[1] + deltaPos[1]).normalized;
            QuaternionD r = QuaternionD.FromToRotation(Rotation * v1, Rotation * v2);
            deltaRotation = r * deltaRotation;
        }

    }

    public void OnWheel(float wheel)
    {
        // Each wheel unit halves or doubles the target, positive values zooming in.
        if(!animatedZoom.Processing)
            targetTan = targetTan * Mathf.Pow(2.0f, -wheel);
    }


    private bool HitTestOnSphere(Vector3D pos, out Vector3D ret, double scaleCoef)
    {
        // The touch ray is scaled to the centre's depth and intersected with the sphere at
        // CameraDistance·forward; solving |t·p − c·forward|² = R² gives this discriminant, and the
        // smaller root is the near hit. On a miss ret is the point in the centre's plane.
        pos = (pos - new Vector3D(Screen.width / 2.0, Screen.height / 2.0, 0)) * scaleCoef;
        double screentan = ScreenTan;
        Vector3D p = MathEx.ScreenCenteredToWorldPoint(pos, QuaternionD.identity, screentan);
        p *= CameraDistance / p.z;

        double a = p.x * p.x + p.y * p.y;
        double b = ColliderRadius;
        double bb = b * b;
        double c = CameraDistance;
        double cc = c * c;
        double delta = bb * (cc + a) - a * cc;
        if (delta >= 0)
        {
            double t = (cc - Math.Sqrt(delta)) / (cc + a);
            ret = p * t;
            return true;
        }
        else
        {
            ret = p;
            return false;
        }
    }

    public bool ScreenToVertex(Vector3D pos, out Vector3D ret)
    {
        if(HitTestOnSphere(pos, out ret, 1f))
        {
            // The hit, taken relative to the sphere centre, is rotated by Rotation.
            ret = Rotation * (ret - CameraDistance * Vector3D.forward);
            return true;
        }
        else return false;
    }

    private bool ScreenMoveToSphere(Vector3D pos, Vector3D delta, ref Vector3D v1, ref Vector3D v2)
    {
        // In free mode the point is moved onto the line through the screen centre along the drag,
        // keeping its distance from the centre.
        if(!Axis.HasValue)
        {
            Vector3D s = new Vector3D(Screen.width / 2.0, Screen.height / 2.0, 0);
            Vector3D nd = delta.normalized;
            Vector3D pos1 = nd * Vector3D.Dot(nd, pos - s);
            pos = s + pos1.normalized * Vector3D.Distance(ref pos, ref s);
        }

        Vector3D center = Vector3D.forward * CameraDistance;
        Vector3D vertex1 = Vector3D.back, vertex2 = Vector3D.back;
        // v1 is the current point and v2 the previous one, as unit vectors from the centre; a miss
        // retries with a scale from the sphere's angular size against the view's, and total
        // failure leaves v1 and v2 unchanged.
        if (HitTestOnSphere(pos, out vertex1, this.mouseCoef) && HitTestOnSphere(pos - delta, out vertex2, this.mouseCoef))
        {
            v1 = (vertex1 - center).normalized;
            v2 = (vertex2 - center).normalized;
            return true;
        }

        {
            double angle = Math.Asin(MathEx.clamp01(this.ColliderRadius / this.CameraDistance));
            double coefTouch = Math.Tan(angle) / (this.Tan * Math.Max(Screen.width, Screen.height) / Screen.height);
            if(HitTestOnSphere(pos, out vertex1, coefTouch) && HitTestOnSphere(pos - delta, out vertex2, coefTouch))
            {
                v1 = (vertex1 - center).normalized;
                v2 = (vertex2 - center).normalized;
                return true;
            }
        }

        return false;
    }
    public void Update()
    {
        var dt = Time.deltaTime;


        if (animatedZoom.Processing)
        {
            userTan = animatedZoom.Update(dt);
        }




        // Blend factor is 0.2 at 50 frames per second or faster and grows with longer frames, e.g.
        // 0.4 at 25, reaching 1 once a frame lasts 0.1 s.
        double a = Math.Min(1, RubberStep * Math.Max(1, dt * 50));
        if (!animatedZoom.Processing)
        {
            // userTan follows the rubber-clamped target; after release the target itself relaxes
            // into the hard range, so an overshoot springs back.
            double targetTanClamped = ClampedTan(targetTan, MinUserTan, MaxUserTan);
            userTan = userTan * (1 - a) + targetTanClamped * a;
            if(!touched) targetTan = targetTan * (1 - a) + MathEx.clamp(targetTan, MinUserTan, MaxUserTan) * a;
        }

        QuaternionD animationStep = QuaternionD.identity;
        if (Axis.HasValue && !animatedRotation.Processing)
        {
            Vector3D axis = Axis.Value;
            Vector3D horizontAxis = axis.orthogonal.normalized;
            QuaternionD axisRotation = QuaternionD.LookRotation(horizontAxis, axis);
            // surfaceLift is the current elevation relative to Axis, used to clamp total pitch.
            double surfaceLift = MathEx.RotationLiftOverHorizont(Rotation, axisRotation);
            double tangentY, tangentX;
            if (!touched)
            {
                // Inertia: the step below takes 20 percent of the grown angle, so what is left
                // shrinks to 1.18 × 0.8 ≈ 0.944 per frame.
                tangentY = deltaAngle.y * RubberStep * speedDecrease;
                tangentX = deltaAngle.x * RubberStep * speedDecrease;
            }
            else
            {
                Vector3D v1 = Vector3D.back, v2 = Vector3D.back;
                ScreenMoveToSphere(mousePos, mouseDelta, ref v1, ref v2);
                // Pitch comes from the change in height of the two hit points, and yaw from their
                // change in azimuth around Axis, wrapped to ±π.
                tangentY = Math.Asin(v1.y) - Math.Asin(v2.y);
                QuaternionD surfaceRotation = QuaternionD.Inverse(axisRotation) * this.Rotation;
                Vector3D v1s = surfaceRotation * v1;
                Vector3D v2s = surfaceRotation * v2;
                tangentX = MathEx.toPI(Math.Atan2(v2s.x, v2s.z) - Math.Atan2(v1s.x, v1s.z));

                // Yaw fades near the poles: sin(88.2°) is about 0.9995, so at userTan 1 yaw is
                // full below |y| 0.8995 and zero at 0.9995.
                double coef = (Math.Sin(Math.PI / 2 * 0.98) - Math.Max(Math.Abs(v1s.y), Math.Abs(v2s.y))) * 10 / this.userTan;
                tangentX *= MathEx.clamp01(coef);
            }

            deltaAngle.x = MathEx.toPI(deltaAngle.x + tangentX);

            double maxLift = this.MinCameraLift.HasValue
                ? MathEx.clamp(this.MinCameraLift.Value, -Math.PI / 2 * 0.98, +Math.PI / 2 * 0.98)
                : +Math.PI / 2 * 0.98;

            // Total elevation stays between −88.2 degrees and the limit from MinCameraLift, which
            // is itself capped at ±88.2.
            deltaAngle.y = MathEx.clamp(deltaAngle.y + tangentY, -Math.PI / 2 * 0.98 - surfaceLift, maxLift - surfaceLift);
            Vector3D stepAngle = deltaAngle;

            // Above a threshold tied to the field of view (0.0225 degrees at 45), only 20 percent
            // is applied and the rest kept; below it the remainder is applied at once.
            if (stepAngle.magnitude > FieldOfView * 0.0005 * Math.PI / 180)
            {
                stepAngle = deltaAngle * RubberStep;
                deltaAngle -= stepAngle;
            }
            else
            {
                deltaAngle = Vector3D.zero;
            }

            QuaternionD step_rotX = QuaternionD.AngleAxis(stepAngle.x, axis);
            // Yaw turns about Axis, pitch about the view's current left direction.
            QuaternionD step_rotY = QuaternionD.AngleAxis(stepAngle.y, (Rotation) * Vector3D.left);
            animationStep = step_rotX * step_rotY;
        }
        else
        {
            if (touched)
            {
                Vector3D v1, v2;
                {
                    v1 = Vector3D.back;
                    v2 = Vector3D.back;
                    ScreenMoveToSphere(mousePos, mouseDelta, ref v1, ref v2);
                }

                animationStep = QuaternionD.FromToRotation(Rotation * v1, Rotation * v2);
            }
            else
            {
                // After release the queued rotation keeps playing out as inertia.
                animationStep = QuaternionD.Slerp(QuaternionD.identity, this.deltaRotation, RubberStep * speedDecrease);
            }

            this.deltaRotation = animationStep * this.deltaRotation;

            double angle = 0.0;
            Vector3D axis = Vector3D.up;
            this.deltaRotation.GetAxisAngle(out axis, out angle);

            // A share a of the accumulated rotation is applied now and the rest kept; below 0.09
            // degrees it is applied whole and cleared.
            if (angle > 0.09 * Math.PI / 180)
            {
                animationStep = QuaternionD.AngleAxis(angle * a, axis);
                this.deltaRotation = QuaternionD.AngleAxis(angle * (1 - a), axis);
            }
            else
            {
                animationStep = this.deltaRotation;
                this.deltaRotation = QuaternionD.identity;
            }
        }

        if(animatedRotation.Processing)
        {
            // Input during a rotation animation is folded into its source, so the animation
            // continues from the pushed orientation.
            animatedRotation.src = animationStep * animatedRotation.src;
            userRotation = animatedRotation.Update(dt);
        }
        else
        {
            userRotation = animationStep * userRotation;
        }


        // Each move delta is used by only one Update.
        mouseDelta = Vector3D.zero;

        if(!touched && baseSpeed != 0.0)
        {
            // Idle spin about Axis, or about the view's up direction when no Axis is set.
            Vector3D axis = Axis.HasValue ? Axis.Value : Rotation * Vector3D.up;
            userRotation = QuaternionD.AngleAxis(baseSpeed * dt, axis) * userRotation;
        }
    }
}
