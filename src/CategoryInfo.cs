/*
 * Serializable record holding a category's numeric id, name and integer type.
 */
using UnityEngine;
using System;
using Newtonsoft.Json;

[Serializable]
public class CategoryInfo {

	public long id;

	public string name;

	public int type;

	/// <summary>
	/// Parameterless constructor creates an instance whose fields are then set directly.
	/// </summary>
	public CategoryInfo(){}

}
