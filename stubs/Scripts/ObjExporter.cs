// Small working replacement for the OBJ export script ExportOnStart used (ObjExporter): writes a mesh to a Wavefront OBJ file.
using UnityEngine;
using System.Globalization;
using System.IO;
using System.Text;

public class ObjExporter
{
	/// <summary>
	/// Writes the filter's mesh to filename as it stands in the scene: its vertices and normals go
	/// through the object's transform. Faces count from 1 and name a uv and a normal only when the
	/// mesh has one per vertex. A missing filter or mesh writes nothing.
	/// </summary>
	public static void MeshToFile(MeshFilter mf, string filename)
	{
		if(mf == null || mf.mesh == null)
		{
			Debug.Log("ObjExporter: no mesh to write to " + filename);
			return;
		}
		Mesh mesh = mf.mesh;
		Transform t = mf.transform;
		CultureInfo inv = CultureInfo.InvariantCulture;
		StringBuilder sb = new StringBuilder();

		sb.Append("g ").Append(mf.name).Append('\n');
		Vector3[] vertices = mesh.vertices;
		foreach(Vector3 v in vertices)
		{
			Vector3 w = t.TransformPoint(v);
			sb.Append(string.Format(inv, "v {0} {1} {2}\n", w.x, w.y, w.z));
		}
		Vector3[] normals = mesh.normals;
		bool hasNormals = normals != null && normals.Length == vertices.Length && vertices.Length > 0;
		if(hasNormals)
		{
			foreach(Vector3 n in normals)
			{
				Vector3 w = t.TransformDirection(n);
				sb.Append(string.Format(inv, "vn {0} {1} {2}\n", w.x, w.y, w.z));
			}
		}
		Vector2[] uv = mesh.uv;
		bool hasUV = uv != null && uv.Length == vertices.Length && vertices.Length > 0;
		if(hasUV)
		{
			foreach(Vector2 p in uv)
				sb.Append(string.Format(inv, "vt {0} {1}\n", p.x, p.y));
		}

		int[] triangles = mesh.triangles;
		for(int i = 0; i + 2 < triangles.Length; i += 3)
		{
			sb.Append('f');
			for(int k = 0; k < 3; k++)
			{
				int index = triangles[i + k] + 1;
				sb.Append(' ').Append(index);
				if(hasUV && hasNormals)
					sb.Append('/').Append(index).Append('/').Append(index);
				else if(hasUV)
					sb.Append('/').Append(index);
				else if(hasNormals)
					sb.Append("//").Append(index);
			}
			sb.Append('\n');
		}

		File.WriteAllText(filename, sb.ToString());
	}
}
