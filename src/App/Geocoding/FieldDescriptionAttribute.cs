/*
 * Defines an attribute that attaches a single description string to a field.
 */
using System;
using System.Xml.Serialization;
using System.Xml.Schema;
using Microsoft.Win32;
using System.ComponentModel;
namespace App.Geocoding {
[AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]class FieldDescriptionAttribute : Attribute {
public FieldDescriptionAttribute(String description) { Description = description; }
/// <summary>
/// Assigned only in the constructor and read-only to other code afterwards.
/// </summary>
public String Description { get; private set; }
}
}
