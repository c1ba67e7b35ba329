/*
 * Wraps a Type and an optional target object so that members can be read, written and called by
 * name through reflection, reaching public and non-public, static and instance members alike. The
 * indexers Field[...] and Property[...] return small wrapper objects that forward to
 * GetField/SetField and GetProperty/SetProperty, and this[name] forwards to GetMethod. Every
 * lookup that finds nothing throws a plain Exception naming the type and the member, so failures
 * surface at the call site rather than as nulls.
 */
using System;
using System.Reflection;
using HarmonyLib;

namespace Competitive
{
  public class Refractor
  {
    /// <summary>
    /// Every lookup uses these flags; covering both static and instance members lets one Refractor
    /// serve either kind, with Instance left null when only static members are used.
    /// </summary>
    private readonly BindingFlags bindingFlags;
    public readonly object Instance;
    private readonly Type type;

    public RefractorField Field
    {
      // A new wrapper is built on each access and holds nothing but this Refractor, so Field["x"]
      // = v does the same as SetField("x", v).
      get => new RefractorField(this);
    }

    public RefractorProperty Property
    {
      get => new RefractorProperty(this);
    }

    public Func<object[], object> this[string methodName]
    {
      get => GetMethod(methodName);
    }

    public Refractor(object instance, Type type)
    {
      if (type == null)
        throw new ArgumentNullException("type");
      this.bindingFlags = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
      this.Instance = instance;
      this.type = type;
    }

    public Refractor(object instance, string type)
    {
      if (type == null)
        throw new ArgumentNullException("type");
      this.bindingFlags = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
      this.Instance = instance;
      // AccessTools.TypeByName returns null when no loaded type matches the name, and the next
      // check turns that into an exception.
      this.type = AccessTools.TypeByName(type);
      if (this.type == null)
        throw new Exception("Could not get the type " + type + ".");
    }

    public object GetField(string fieldName)
    {
      FieldInfo fieldInfo = this.type.GetField(fieldName, this.bindingFlags);
      if (fieldInfo == null)
        throw new Exception("Could not get the value of the field " + this.type.Name + "."  + fieldName + ".");
      return fieldInfo.GetValue(this.Instance);
    }

    public void SetField(string fieldName, object fieldValue)
    {
      FieldInfo fieldInfo = this.type.GetField(fieldName, this.bindingFlags);
      if (fieldInfo == null)
        throw new Exception("Could not set the value of the field " + this.type.Name + "." + fieldName + ".");
      fieldInfo.SetValue(this.Instance, fieldValue);
    }
    
    public object GetProperty(string propertyName)
    {
      PropertyInfo propertyInfo = this.type.GetProperty(propertyName, this.bindingFlags);
      if (propertyInfo == null)
        throw new Exception("Could not get the value of the property " + this.type.Name + "." + propertyName + ".");
      // GetGetMethod(true) also returns non-public getters; a property with no getter reaches the
      // second throw, which carries the same message.
      MethodInfo method = propertyInfo.GetGetMethod(true);
      if (method == null)
        throw new Exception("Could not get the value of the property " + this.type.Name + "." + propertyName + ".");
      return method.Invoke(this.Instance, null);
    }

    public void SetProperty(string propertyName, object propertyValue)
    {
      PropertyInfo propertyInfo = this.type.GetProperty(propertyName, this.bindingFlags);
      if (propertyInfo == null)
        throw new Exception("Could not set the value of the property " + this.type.Name + "." + propertyName + ".");
      MethodInfo method = propertyInfo.GetSetMethod(true);
      if (method == null)
        throw new Exception("Could not set the value of the property " + this.type.Name + "." + propertyName + ".");
      method.Invoke(this.Instance, new object[] { propertyValue });
    }

    public Func<object[], object> GetMethod(string methodName)
    {
      // The lookup happens once, here, so a missing method throws when the delegate is requested,
      // not when it is called; for an overloaded name, Type.GetMethod throws
      // AmbiguousMatchException instead.
      MethodInfo methodInfo = this.type.GetMethod(methodName, this.bindingFlags);
      if (methodInfo == null)
        throw new Exception("Could not invoke the method " + this.type.Name + "." + methodName + ".");
      return arguments =>
      {
        // Static methods get a null target, so they can be called even when Instance is null.
        if (methodInfo.IsStatic)
          return methodInfo.Invoke(null, arguments);
        else
          return methodInfo.Invoke(this.Instance, arguments);
      };
    }

    public class RefractorField
    {
      private readonly Refractor refractor;

      public RefractorField(Refractor refractor)
      {
        this.refractor = refractor;
      }

      public object this[string fieldName]
      {
        get => this.refractor.GetField(fieldName);
        set => refractor.SetField(fieldName, value);
      }
    }

    public class RefractorProperty
    {
      private readonly Refractor refractor;

      public RefractorProperty(Refractor refractor)
      {
        this.refractor = refractor;
      }

      public object this[string propertyName]
      {
        get => this.refractor.GetProperty(propertyName);
        set => this.refractor.SetProperty(propertyName, value);
      }
    }
  }
}
