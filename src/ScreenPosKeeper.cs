using System;
using System.Collections.Generic;
using Evrerel.Lib;
using Evrerel.StarWalk;

/// <summary>
/// Keeps the tracked sky object at the centred screen position it had at Remember when the view is
/// reoriented.
/// </summary>
public static class ScreenPosKeeper
{
	private static SkyObject tracked = null;
	private static Vector3D screenPos = Vector3D.zero;

	public static void Remember()
	{
		// screenPos is zero when nothing is tracked, and Apply then declines.
		tracked = SkyCore.skyViewer.GetTrackedObject;
		if (tracked == null)
			screenPos = Vector3D.zero;
		else
			screenPos = MathEx.WorldToScreenCenteredPoint(tracked.direction, SkyCore.skyViewer.Rotation, SkyCore.skyViewer.Tan);
	}

	public static bool Apply()
	{
		QuaternionD rot = SkyCore.skyViewer.Rotation;
		if (!Apply(ref rot))
			return false;
		SkyCore.skyViewer.Rotation = rot;
		return true;
	}

	public static bool Apply(ref QuaternionD output)
	{
		// A z of zero or below means no usable remembered position.
		if (screenPos.z <= 0)
			return false;

		var sel = SkyCore.selection.GetSelectedObject;
		// Keeping is skipped when a different object is selected.
		if (sel != null && sel != tracked)
			return false;

		//no job if below horizont (screen keeping tends to pitch lifting)
		Vector3D up = SkyCore.navigator.GetObserverUpDirection();
		QuaternionD currRot = SkyCore.skyViewer.Rotation;
		// A lift of a quarter turn or more over the horizon is left alone, since keeping would
		// push the pitch further.
		if (Math.Abs(MathEx.RotationLiftOverHorizont(currRot, SkyCore.navigator.LookRotation())) >= Math.PI / 2)
			return false;

		QuaternionD keepingRot = RotationByDirAndScreen(tracked.direction, screenPos, up, SkyCore.skyViewer.Tan);

		// output is only written when true is returned.
		output = ScreenKeepingFade(screenPos, currRot, keepingRot, up);

		return true;
	}

	//in world will get specified direction, but in screen will rotate point keeping position.
	//unlike of simple LookAt provides stable result
	//if direction could not be fitted, take look at and turn around up for closes fit
	public static QuaternionD RotationByDirAndScreen(Vector3D worldDir, Vector3D screenCenteredPos, Vector3D up, double tan)
	{
		double worldCenteredDist = Vector3D.Distance(ref worldDir, ref up);
		Vector3D worldPos = MathEx.ScreenCenteredToWorldPoint(screenCenteredPos, QuaternionD.identity, tan).normalized;

		//fit in sphere and along with mercator distortions
		double minWorldX = Math.Sqrt(Math.Pow(worldCenteredDist, 2) - Math.Pow(worldCenteredDist, 4) / 4);
		if (Math.Abs(worldPos.x) > minWorldX)
		{
			worldPos.x = Math.Sign(worldPos.x) * minWorldX;
			// Recomputing z keeps worldPos on the unit sphere with its original z sign.
			worldPos.z = Math.Sign(worldPos.z) * Math.Sqrt(1d - worldPos.x * worldPos.x - worldPos.y * worldPos.y);
		}

		double img2Dist = worldCenteredDist * worldCenteredDist - worldPos.x * worldPos.x;
		Vector3D middlePoint = new Vector3D(0, worldPos.y, worldPos.z);
		double middleLen = middlePoint.magnitude;
		if (middleLen == 0)
			return QuaternionD.LookRotation(worldDir, up);//в центре экрана что-то, и вокруг этого что-то точно повернуть получается

		double middlePart = (1 + middlePoint.sqrMagnitude - img2Dist) / (2 * middleLen);

		Vector3D up2worldDir = (worldDir - Vector3D.Dot(up, worldDir) * up);
		Vector3D bindAxis = Vector3D.Cross(up2worldDir, up).normalized;



		//Есть две пары решений
		List<QuaternionD> solutions = new List<QuaternionD>();
		for (int n = 0; n != 2; n++)
		{
			// The two signs of acos give two candidates. Clamping avoids NaN when no exact fit
			// exists.
			double worldOffset = Math.Atan2(worldPos.y, worldPos.z) + (1 - 2 * n) * Math.Acos(MathEx.clamp(middlePart, -1, 1));
			// Skipping these offsets can leave zero, one or two solutions.
			if (worldOffset < 0 && worldOffset > -Math.PI)
				continue; //избегаем решений, дающих поворот за горизонт, но не спасает если он и так был (от не) повёрнут
			Vector3D propUpRotatedBy = QuaternionD.AngleAxis(-worldOffset, bindAxis) * up;
			QuaternionD calcRotation = QuaternionD.LookRotation(propUpRotatedBy, up);



			//извлекаем точку, получающуюся в центре
			Vector3D worldCentral = worldDir - Vector3D.Dot(up, worldDir) * up;
			Vector3D screenCentralPos = MathEx.ScreenCenteredToWorldPoint(screenCenteredPos, calcRotation, tan).normalized; //нашли
			Vector3D screemCentralPosCentered = screenCentralPos - Vector3D.Dot(up, screenCentralPos) * up;

			//витками назад, если нужно
			calcRotation = QuaternionD.FromToRotation(screemCentralPosCentered.normalized, worldCentral.normalized) * calcRotation;
			solutions.Add(calcRotation);
		}


		if (solutions.Count == 0)
			return QuaternionD.LookRotation(worldDir, up);
		if (solutions.Count == 1)
			return solutions[0];


		//выбираем лучшее решение из найденных двух
		QuaternionD byPositionRot = SkyCore.navigator.LookRotation();
		double[] liftness = { SkyCore.skyViewer.RotationLiftExcess(solutions[0], byPositionRot), SkyCore.skyViewer.RotationLiftExcess(solutions[1], byPositionRot) };


		// Past LiftGap the lower lift wins. Otherwise the candidate nearest the current rotation
		// wins, to avoid jumps.
		if (Math.Max(liftness[0], liftness[1]) > SkyCore.skyViewer.LiftGap)
			return solutions[liftness[0] < liftness[1] ? 0 : 1];
		else
			return solutions[Math.Abs(MathEx.toPI(QuaternionD.Angle(SkyCore.skyViewer.Rotation, solutions[0]))) < Math.Abs(MathEx.toPI(QuaternionD.Angle(SkyCore.skyViewer.Rotation, solutions[1]))) ? 0 : 1];
	}

	//Фейдим к наклонённому повороту, чтобы в экранных краях не болталась
	static QuaternionD ScreenKeepingFade(Vector3D screenCenteredPos, QuaternionD rotSimple, QuaternionD rotKept, Vector3D up)
	{
		//расстояние до края экрана в значимых процентах
		double k = MathEx.DistanceFromScreenBorders(screenCenteredPos) * SkyCore.skyViewer.FieldOfView / 2 - 1;
		//сглаживание глубже в центре экрана
		double insides = MathEx.clamp01(k / 15);

		// LookRotation with up re-levels the blended forward direction.
		return QuaternionD.LookRotation((rotSimple * Vector3D.forward * insides + rotKept * Vector3D.forward * (1 - insides)).normalized, up);
	}
}
