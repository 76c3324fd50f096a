/*
 * Turns a panorama texture into a cylinder mesh of 32 segments, kept as an inactive child until it
 * is shown. LateUpdate moves this object to the main camera's position each frame without rotating
 * it, so the image stays centred and keeps its bearing. ShowPano and HidePano toggle the child and
 * raise Pano events only when the state actually changes; GetUnloadOp hides it.
 */
using System;
using eldalio.Operations;
using UnityEngine;

namespace Zenvoro.Content.ARP
{
	/// <summary>
	/// A panorama image on the inside of a cylinder that stays centred on the camera; raises Pano Shown and Hidden.
	/// </summary>
	public class ScenePanoBehaviour : MonoBehaviour, ISceneContentInteraction, ISceneContentInteraction_Pano, ISceneContentInteraction_EventBroadcaster
	{
		private const int Segments = 32;
		private const float Radius = 10f;

		public bool autoShow;

		private GameObject cylinder;
		private bool shown;

		public event InteractionEventHandler InteractionEvent;

		/// <summary>
		/// Builds the cylinder: the image spans horizontalDegrees around, its height keeps the image's aspect
		/// scaled by verticalRatio, and its left edge starts at northBearing degrees.
		/// </summary>
		public void Build(Texture2D tex, float horizontalDegrees, float verticalRatio, float northBearing)
		{
			// Zero or negative degrees means a full circle. Example: 360 degrees, a 4096x1024
			// texture and ratio 1 give an arc of 6.283 and a height of 6.283 * 10 * 1024 / 4096 ≈
			// 15.7, a quarter of the 62.8 circumference, matching the image's 4:1 aspect.
			float arc = (horizontalDegrees <= 0f ? 360f : horizontalDegrees) * Mathf.Deg2Rad;
			float height = arc * Radius * tex.height / Mathf.Max(1, tex.width) * (verticalRatio <= 0f ? 1f : verticalRatio);
			// 33 columns of one bottom and one top vertex make 66 vertices; 32 quads of two
			// triangles each make 192 indices. On a full circle the last column repeats angle 0 at
			// u 1.
			Vector3[] verts = new Vector3[(Segments + 1) * 2];
			Vector2[] uvs = new Vector2[verts.Length];
			int[] tris = new int[Segments * 6];
			for (int i = 0; i <= Segments; i++)
			{
				float u = (float)i / Segments;
				float angle = u * arc;
				Vector3 dir = new Vector3(Mathf.Sin(angle) * Radius, 0f, Mathf.Cos(angle) * Radius);
				verts[i * 2] = dir + Vector3.down * (height * 0.5f);
				verts[i * 2 + 1] = dir + Vector3.up * (height * 0.5f);
				uvs[i * 2] = new Vector2(u, 0f);
				uvs[i * 2 + 1] = new Vector2(u, 1f);
				if (i < Segments)
				{
					int v = i * 2;
					Array.Copy(new int[] { v, v + 3, v + 1, v, v + 2, v + 3 }, 0, tris, i * 6, 6);
				}
			}
			Mesh mesh = new Mesh();
			mesh.vertices = verts;
			mesh.uv = uvs;
			mesh.triangles = tris;
			mesh.RecalculateNormals();
			mesh.RecalculateBounds();

			this.cylinder = new GameObject("PanoCylinder");
			this.cylinder.transform.parent = this.transform;
			// northBearing turns the cylinder about the vertical axis, which moves where the
			// image's left edge (u 0, angle 0) points.
			this.cylinder.transform.localRotation = Quaternion.Euler(0f, northBearing, 0f);
			this.cylinder.AddComponent<MeshFilter>().mesh = mesh;
			Material mat = new Material(Shader.Find("Unlit/Texture"));
			mat.name = this.name;
			mat.mainTexture = tex;
			this.cylinder.AddComponent<MeshRenderer>().material = mat;
			this.cylinder.SetActive(false);
		}

		void Start()
		{
			if (this.autoShow)
			{
				this.ShowPano();
			}
		}

		void LateUpdate()
		{
			Camera cam = Camera.main;
			if (cam != null)
			{
				this.transform.position = cam.transform.position;
			}
		}

		public void ShowPano()
		{
			// Without Build there is no cylinder, so nothing is shown and no event is raised.
			if (this.shown || this.cylinder == null)
			{
				return;
			}
			this.shown = true;
			this.cylinder.SetActive(true);
			this.RaiseInteractionEvent("Shown");
		}

		public void HidePano()
		{
			if (!this.shown)
			{
				return;
			}
			this.shown = false;
			this.cylinder.SetActive(false);
			this.RaiseInteractionEvent("Hidden");
		}

		public ISimpleOp GetUnloadOp()
		{
			this.HidePano();
			return null;
		}

		private void RaiseInteractionEvent(string eventName)
		{
			if (this.InteractionEvent != null)
			{
				this.InteractionEvent("Pano", eventName);
			}
		}
	}
}
