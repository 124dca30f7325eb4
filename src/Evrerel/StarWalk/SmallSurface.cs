/*
 * Sets where a small body's mesh and textures come from. They load from external storage, under a
 * folder for the object's type and tag, when the elliptical-object record says they exist;
 * otherwise they come from the default planet assets. In high-quality projection, each
 * transformation update also rebuilds the view-projection matrix.
 */
using System.IO;
using Evrerel.Lib;

namespace Evrerel.StarWalk
{
    public class SmallSurface : SolidSurface
    {
        protected override void ConfigureLoader()
        {
            base.ConfigureLoader();
            var obj = ObjectsDB.GetElliptical(solarObject.id);
            var extendedStorage = Path.Combine(StoreEntry.StorageDirName, "SWStore.ExtSS");
            lodLoader.meshType = obj.hasModel ? LODResourceSourceTypes.AnyFileExternal : LODResourceSourceTypes.StreamingAssets;
            lodLoader.meshPath = obj.hasModel
                ? Path.Combine(extendedStorage, Path.Combine(solarObject.TypeIdentifier, solarObject.tag))
                : Path.Combine("Planets", "Default");
            lodLoader.texturesType = obj.hasTexture
                ? LODResourceSourceTypes.AnyFileExternal
                : LODResourceSourceTypes.StreamingAssets;
            // Overwrites the texturesPath that base.ConfigureLoader had extended with the tag.
            lodLoader.texturesPath = obj.hasTexture
                ? Path.Combine(extendedStorage, Path.Combine(solarObject.TypeIdentifier, solarObject.tag))
                : Path.Combine("Planets", "Default");
        }
        protected override void UpdateTransformation()
        {
            transform.localRotation = solarObject.baseObject.GetLocalRotation(SkyCore.navigator.JD);

            if (SkyCore.ProjectionHighQuality)
            {
                // rectifying offset up to viewer's position
                var offset = solarObject.position - (Vector3D) transform.position;
                var distance = Vector3D.Distance(solarObject.position, SkyCore.skyViewer.ObserverCameraPosition);
                // Near is the distance to the body's surface and far is its diameter: at distance
                // 10 and radius 1 this gives near 9 and far 2.
                var near = distance - solarObject.SurfaceRadius;
                var far = 2 * solarObject.SurfaceRadius;
                SkyCore.UpdateMatrix(ref mvp1, (SkyCore.skyViewer.ObserverCameraPosition - offset),
                                     transform.localToWorldMatrix, near, far);
                renderer.material.SetMatrix("mvp1", mvp1);
            }
        }
    }
}
