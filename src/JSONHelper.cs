/*
 * Converts between objects and SimpleJSON nodes by reflecting over public fields, recursing into
 * fields that hold class instances.
 */
using System;
using System.Reflection;
using SimpleJSON;

public class JSONHelper {

	public static JSONNode ToJSON(object obj) {
		JSONClass node = new JSONClass();

		var type = obj.GetType();
		var fields = type.GetFields();

		foreach(FieldInfo field in fields) {
			object val = field.GetValue(obj);

			// Fields whose type derives directly from object, except string, recurse; all others,
			// value types and strings included, are stored as their ToString text.
			if(field.FieldType.BaseType == typeof(System.Object) && field.FieldType.FullName != "System.String") {
				node.Add(field.Name, ToJSON(val));
			} else {
				node.Add(field.Name, val.ToString());
			}
		}

		return node;
	}

	public static object ToObject(JSONNode node, object obj) {
		var type = obj.GetType();
		var fields = type.GetFields();

		if(node.Count > 0) {
			foreach(FieldInfo field in fields) {
				if(field.FieldType == typeof(bool)) {
					field.SetValue(obj, node[field.Name].AsBool);
				} else if(field.FieldType == typeof(int)) {
					field.SetValue(obj, node[field.Name].AsInt);
				} else if(field.FieldType == typeof(float)) {
					field.SetValue(obj, node[field.Name].AsFloat);
				} else if(field.FieldType == typeof(string)) {
					field.SetValue(obj, node[field.Name].Value);
				} else {
					// Other types recurse into the object already held in the field, so nested
					// objects must exist beforehand.
					field.SetValue(obj, ToObject(node[field.Name], field.GetValue(obj)));
				}
			}
		}

		return obj;
	}
}
