// Plain stand-in for Foundation.RegisterAttribute (iOS can't be built here): it registers nothing.
namespace Foundation;

/// <summary>Names the class for the Objective-C runtime.</summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class RegisterAttribute(string name) : Attribute
{
    public string Name { get; } = name;
}
