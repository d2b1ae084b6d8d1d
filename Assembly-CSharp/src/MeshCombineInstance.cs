using UnityEngine;
using System.Collections;

/// <summary>
/// One avatar part for MeshCombineUtility2 (Avatar.CombineMeshes): the part's skinned renderer,
/// whose mesh is combined, the submesh to take, and the matrix that places its vertices.
/// </summary>
public class MeshCombineInstance
{
	/// <summary>
	/// Instance id of the part's mesh, telling the parts' meshes apart.
	/// </summary>
	public int meshInstanceID;
	public SkinnedMeshRenderer renderer;
	public int subMeshIndex;
	/// <summary>
	/// Identity: the parts are made on the avatar's rig, so their vertices are already in the
	/// rig's bind pose space and are combined as they are.
	/// </summary>
	public Matrix4x4 transform = Matrix4x4.identity;

	/// <summary>
	/// Skins the part on the avatar's own rig: its renderer takes the avatar's bones, so the part
	/// moves with the avatar, and the bone indices of its weights, which the combined mesh keeps
	/// unchanged, point into that one bone list. The part's own weights are kept; the avatar's
	/// weights are not needed for that.
	/// </summary>
	public MeshCombineInstance(SkinnedMeshRenderer renderer, int subMeshIndex, Transform[] bones, BoneWeight[] weights)
	{
		this.renderer = renderer;
		this.subMeshIndex = subMeshIndex;
		if(renderer.sharedMesh)
			meshInstanceID = renderer.sharedMesh.GetInstanceID();
		if(bones != null && bones.Length > 0)
			renderer.bones = bones;
	}
}
