// [Marshaling(...)] has the shape of [MarshalAs(...)]: the alias keeps the real marshaling.
global using MarshalingAttribute = System.Runtime.InteropServices.MarshalAsAttribute;
