/*
 * Defines an attribute that gives a field one name string, fixed at construction; AllowMultiple
 * false forbids repeats.
 */
using System;
using System.Xml.Serialization;
using System.Xml.Schema;
using Microsoft.Win32;
namespace App.Geocoding {
[AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]class FieldNameAttribute : Attribute {
public FieldNameAttribute(String name) { Name = name; }
public String Name { get; private set; }
}
}
