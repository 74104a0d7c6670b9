using System;

/// <summary>
/// Attribute for a constructor/constructor overload that can handle serialisation/deserialisation.
/// </summary>
[AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Property, AllowMultiple = false)]
public sealed class SerialiseConstructorAttribute : Attribute {}
