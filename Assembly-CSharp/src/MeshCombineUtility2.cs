/*
 * Merges several meshes, or one submesh of each, into one new mesh. Every position, normal and
 * tangent is moved by its instance's transform, UVs come from the instance's atlas UVs or the
 * mesh's own, and triangle or strip indices are shifted by the number of vertices placed before
 * that mesh. Combine walks the instance array in the same order in every pass, and each pass keeps
 * its own running offset that advances by the mesh's vertex count, which keeps the per-vertex
 * arrays aligned. Instances with no mesh are skipped in every pass. CombineWeights merges bone
 * weights the same way, and DuplicateTransform clones a transform hierarchy into a list.
 */
using UnityEngine;
using System.Collections;

public partial class MeshCombineUtility2 {
	/// <summary>
	/// One source for Combine: a mesh or the renderer that supplies it, the submesh to take, the
	/// matrix applied to its positions and normals, and optional replacement UVs.
	/// </summary>
	public struct MeshInstance {
		public Mesh mesh;
		/// <summary>
		/// Instance id of the source mesh (MeshCombineInstance.meshInstanceID).
		/// </summary>
		public int meshInstanceID;
		/// <summary>
		/// An instance given by its renderer (Avatar.CombineMeshes) takes the renderer's mesh
		/// when mesh is not set.
		/// </summary>
		public SkinnedMeshRenderer renderer;
		public int subMeshIndex;
		public Matrix4x4 transform;
		public Vector2[] atlasUVs;
		public Transform[] bones;
		public int boneCount;
	}

	/// <summary>
	/// The first loop writes the filled-in mesh and atlasUVs back into the caller's array, because
	/// struct array elements are assigned by index, so the caller still sees them after the call.
	/// </summary>
	public static Mesh Combine(MeshInstance[] combines, bool generateStrips) {
		// Instances given by renderer get that renderer's mesh, and instances with no atlas UVs
		// keep their mesh's own UVs.
		for (int c = 0; c < combines.Length; c++) {
			if (!combines[c].mesh && combines[c].renderer)
				combines[c].mesh = combines[c].renderer.sharedMesh;
			if (combines[c].atlasUVs == null && combines[c].mesh)
				combines[c].atlasUVs = combines[c].mesh.uv;
		}
		int vertexCount = 0;
		int triangleCount = 0;
		int stripTriangleCount = 0;
		foreach (MeshInstance combine in combines) {
			if (combine.mesh) {
				vertexCount += combine.mesh.vertexCount;
				if (generateStrips) {
					int length = combine.mesh.GetTriangleStrip(combine.subMeshIndex).Length;
					// One submesh with no strip data turns strips off for the whole result, and
					// the triangle count below is used instead.
					if (length == 0) {
						generateStrips = false;
					} else {
						// Strips are joined with degenerate indices: 2 when the running count is
						// even and 3 when it is odd, so every strip starts at an even index and
						// keeps its winding. E.g. strips of 5 and 4 give 5, then 5+3=8, then
						// 8+4=12.
						if (stripTriangleCount != 0)
							stripTriangleCount += ((stripTriangleCount & 1) == 1) ? 3 : 2;
						stripTriangleCount += length;
					}
				}
			}
		}
		// Triangle indices are counted only when strips are off; otherwise triangles stays an
		// empty array.
		if (!generateStrips) {
			foreach (MeshInstance combine in combines) {
				if (combine.mesh)
					triangleCount += combine.mesh.GetTriangles(combine.subMeshIndex).Length;
			}
		}
		Vector3[] vertices = new Vector3[vertexCount];
		Vector3[] normals = new Vector3[vertexCount];
		Vector4[] tangents = new Vector4[vertexCount];
		Vector2[] uv = new Vector2[vertexCount];
		Vector2[] uv2 = new Vector2[vertexCount];
		int[] triangles = new int[triangleCount];
		int[] stripTriangles = new int[stripTriangleCount];
		// Each copy loops over the source length but advances by vertexCount, so a mesh whose
		// array is empty (no normals, tangents or second UVs) leaves zeros in its slots without
		// shifting the meshes after it.
		int vertexOffset = 0;
		foreach (MeshInstance instance in combines) {
			if (instance.mesh)
				Copy(instance.mesh.vertexCount, instance.mesh.vertices, vertices, ref vertexOffset, instance.transform);
		}
		int normalOffset = 0;
		foreach (MeshInstance instance in combines) {
			if (instance.mesh) {
				Matrix4x4 localToWorld = instance.transform;
				Matrix4x4 worldToLocal = localToWorld.inverse;
				// Normals go through the inverse transpose so they stay perpendicular to surfaces
				// under non-uniform scale; CopyNormal renormalizes them afterwards.
				Matrix4x4 normalMatrix = worldToLocal.transpose;
				CopyNormal(instance.mesh.vertexCount, instance.mesh.normals, normals, ref normalOffset, normalMatrix);
			}
		}
		normalOffset = 0;
		foreach (MeshInstance instance in combines) {
			if (instance.mesh) {
				Matrix4x4 tangentMatrix = instance.transform;
				Matrix4x4 worldToLocal = tangentMatrix.inverse;
				tangentMatrix = worldToLocal.transpose;
				CopyTangents(instance.mesh.vertexCount, instance.mesh.tangents, tangents, ref normalOffset, tangentMatrix);
			}
		}
		int uvOffset = 0;
		foreach (MeshInstance instance in combines) {
			// atlasUVs was filled from mesh.uv above when not given, so it is set for every
			// instance that has a mesh.
			if (instance.mesh)
				Copy(instance.mesh.vertexCount, instance.atlasUVs, uv, ref uvOffset);
		}
		uvOffset = 0;
		foreach (MeshInstance instance in combines) {
			if (instance.mesh)
				Copy(instance.mesh.vertexCount, instance.mesh.uv1, uv2, ref uvOffset);
		}
		int stripOffset = 0;
		int triangleOffset = 0;
		int baseVertex = 0;
		foreach (MeshInstance instance in combines) {
			if (instance.mesh) {
				if (generateStrips) {
					int[] strip = instance.mesh.GetTriangleStrip(instance.subMeshIndex);
					// Same stitching as in the count above: repeat the last written index, then
					// the new strip's first index once or twice to bring the offset back to even.
					if (stripOffset != 0) {
						if ((stripOffset & 1) == 1) {
							stripTriangles[stripOffset] = stripTriangles[stripOffset - 1];
							stripTriangles[stripOffset + 1] = strip[0] + baseVertex;
							stripTriangles[stripOffset + 2] = strip[0] + baseVertex;
							stripOffset += 3;
						} else {
							stripTriangles[stripOffset] = stripTriangles[stripOffset - 1];
							stripTriangles[stripOffset + 1] = strip[0] + baseVertex;
							stripOffset += 2;
						}
					}
					for (int j = 0; j < strip.Length; j++) {
						stripTriangles[j + stripOffset] = strip[j] + baseVertex;
					}
					stripOffset += strip.Length;
				} else {
					int[] tris = instance.mesh.GetTriangles(instance.subMeshIndex);
					for (int i = 0; i < tris.Length; i++) {
						triangles[i + triangleOffset] = tris[i] + baseVertex;
					}
					triangleOffset += tris.Length;
				}
				// baseVertex is where this mesh's vertices begin, so its local index 0 maps to
				// that slot; e.g. after meshes of 24 and 8 vertices, the third mesh's indices are
				// shifted by 32.
				baseVertex += instance.mesh.vertexCount;
			}
		}
		Mesh mesh = new Mesh();
		mesh.name = "Combined Mesh";
		mesh.vertices = vertices;
		mesh.normals = normals;
		mesh.uv = uv;
		mesh.uv1 = uv2;
		mesh.tangents = tangents;
		if (generateStrips)
			mesh.SetTriangleStrip(stripTriangles, 0);
		else
			mesh.triangles = triangles;
		// Bounds are recalculated last, once the positions are final.
		mesh.boneWeights = CombineWeights(combines);
		mesh.RecalculateBounds();
		return mesh;
	}
	
	/// <summary>
	/// Returns one weight per combined vertex. Meshes with no weights leave their slots as default
	/// weights, and the offset used for later meshes moves past them as well.
	/// </summary>
	public static BoneWeight[] CombineWeights(MeshInstance[] instances) {
		int vertexCount = 0;
		foreach(MeshInstance instance in instances)
		{
			if(instance.mesh)
				vertexCount += instance.mesh.vertexCount;
		}
		
		BoneWeight[] combination = new BoneWeight[vertexCount];
		int offset = 0;
		int boneOffset= 0;
		foreach(MeshInstance instance in instances)
		{
			// Only meshes with weights are copied. Bone indices are written unchanged, so they
			// still refer to each source mesh's own bone list.
			if(instance.mesh != null && instance.mesh.boneWeights != null && instance.mesh.boneWeights.Length > 0)
			{
				CopyBoneWeights(instance.mesh.vertexCount, instance.mesh.boneWeights, combination, ref offset, boneOffset);
				boneOffset += instance.mesh.vertexCount;
			}
			else if(instance.mesh)
				offset += instance.mesh.vertexCount;
		}
		return combination;
	}
	
	static void Copy(int vertexcount, Vector3[] src, Vector3[] dst, ref int offset, Matrix4x4 transform) {
		for (int i=0;i<src.Length;i++)
			dst[i+offset] = transform.MultiplyPoint(src[i]);
		offset += vertexcount;
	}
	
	static void CopyNormal(int vertexcount, Vector3[] src, Vector3[] dst, ref int offset, Matrix4x4 transform) {
		for (int i = 0; i < src.Length; i++)
			dst[i + offset] = transform.MultiplyVector(src[i]).normalized;
		offset += vertexcount;
	}

	/// <summary>
	/// Like CopyNormal for the direction part; w, the handedness of the tangent frame, is kept.
	/// </summary>
	static void CopyTangents(int vertexcount, Vector4[] src, Vector4[] dst, ref int offset, Matrix4x4 transform) {
		for (int i = 0; i < src.Length; i++) {
			Vector3 direction = transform.MultiplyVector(new Vector3(src[i].x, src[i].y, src[i].z)).normalized;
			dst[i + offset] = new Vector4(direction.x, direction.y, direction.z, src[i].w);
		}
		offset += vertexcount;
	}

	static void Copy(int vertexcount, Vector2[] src, Vector2[] dst, ref int offset) {
		for (int i=0;i<src.Length;i++)
			dst[i+offset] = src[i];
		offset += vertexcount;
	}
	
	/// <summary>
	/// The Transform and Matrix4x4 overloads follow the same rule: src is written starting at
	/// offset, and offset then advances by vertexcount, not by src.Length.
	/// </summary>
	static public void Copy(int vertexcount, Transform[] src, Transform[] dst, ref int offset) {
		for (int i=0;i<src.Length;i++)
			dst[i+offset] = src[i];
		offset += vertexcount;
	}
	
	static public void Copy(int vertexcount, Matrix4x4[] src, Matrix4x4[] dst, ref int offset) {
		for (int i=0;i<src.Length;i++)
			dst[i+offset] = src[i];
		offset += vertexcount;
	}
	
	/// <summary>
	/// Rebuilds each BoneWeight field by field into the destination at offset+i.
	/// </summary>
	static void CopyBoneWeights(int vertexcount, BoneWeight[] src, BoneWeight[] dst, ref int offset, int boneOffset) {
		for (int i=0;i<src.Length;i++)
		{
			BoneWeight w = new BoneWeight();
			w.weight0 = src[i].weight0;
			w.weight1 = src[i].weight1;
			w.weight2 = src[i].weight2;
			w.weight3 = src[i].weight3;
			w.boneIndex0 = src[i].boneIndex0;
			w.boneIndex1 = src[i].boneIndex1;
			w.boneIndex2 = src[i].boneIndex2;
			w.boneIndex3 = src[i].boneIndex3;
			dst[i+offset] = w;
		}
		offset += vertexcount;
	}
	
	/// <summary>
	/// Recursively clones original and its children under duplicateParent as empty GameObjects with
	/// the same names and local rotation, position and scale. Each clone is added to allBones
	/// before its children, so the list is in depth-first, parent-first order.
	/// </summary>
	static public void DuplicateTransform(Transform original, Transform duplicateParent, System.Collections.ArrayList allBones) {
		GameObject copy = new GameObject(original.name);
		Transform tc = copy.transform;
		// The parent is set before the local values, so they are applied relative to the new
		// parent.
		tc.parent = duplicateParent;

		tc.localRotation = original.localRotation;
		tc.localPosition = original.localPosition;
		tc.localScale = original.localScale;
		allBones.Add(tc);
		foreach (Transform child in original)
		{
			MeshCombineUtility2.DuplicateTransform(child,tc,allBones);
		}
	}
}
