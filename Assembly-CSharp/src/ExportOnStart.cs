/*
 * On start, passes this object's MeshFilter to ObjExporter.MeshToFile, naming the file
 * exported.obj.
 */
using UnityEngine;

 public class ExportOnStart : MonoBehaviour {
     void Start()
	 {
	    ObjExporter.MeshToFile((MeshFilter)gameObject.GetComponent(typeof(MeshFilter)), "exported.obj");
	 }
 }
