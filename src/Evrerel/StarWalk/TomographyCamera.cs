/*
 * A camera fixed two units behind the origin, looking forward with a square aspect. After its own
 * render it draws the assigned mesh with the material into the render texture, and it marks itself
 * ready once both are present.
 */
using UnityEngine;

namespace Evrerel.StarWalk
{
	public class TomographyCamera : MonoBehaviour
	{

		public Material material;
		public Mesh mesh;
		public RenderTexture renderTexture;
		public bool isReady;

		void Start()
		{
			transform.position = new Vector3(0.0f, 0.0f, -2.0f);
			transform.rotation = Quaternion.LookRotation(Vector3.forward);
			camera.aspect = 1.0f;
		}
		
		void OnPostRender()
		{
			if (material != null && mesh != null)
			{
				// Set on the first frame both are assigned; nothing shown here clears it.
				isReady = true;
				Graphics.SetRenderTarget(renderTexture);
				// Clears only colour, to transparent, and leaves depth untouched.
				GL.Clear(false, true, Color.clear);
				material.SetPass(0);
				Graphics.DrawMeshNow(mesh, Vector3.zero, Quaternion.identity);
			}
		}
	}
}
