// Stand-in for PlayMaker's action attributes, enums, Fsm variable types, FsmEvent and FsmOwnerDefault
// (HutongGames.PlayMaker).
using System;
using UnityEngine;

namespace HutongGames.PlayMaker
{
    public enum VariableType { Int }

    public enum UIHint { Variable, Tag }

    public enum OwnerDefaultOption { UseOwner, SpecifyGameObject }

    public sealed class ActionCategoryAttribute : Attribute { public ActionCategoryAttribute(string category) { } }
    public sealed class ArrayEditorAttribute : Attribute { public ArrayEditorAttribute(VariableType type, string elementName, int fixedSize, int minSize, int maxSize) { } }
    public sealed class CheckForComponentAttribute : Attribute { public CheckForComponentAttribute(Type type) { } }
    public sealed class ObjectTypeAttribute : Attribute { public ObjectTypeAttribute(Type type) { } }
    public sealed class RequiredFieldAttribute : Attribute { }
    public sealed class UIHintAttribute : Attribute { public UIHintAttribute(UIHint hint) { } }

    /// <summary>Base of the variable types; one instance may be shared by several actions of a machine.</summary>
    /// <summary>Base of the variable types; one instance may be shared by several actions of a machine.</summary>
    public abstract class NamedVariable
    {
        public string Name { get; set; }
    }

    public class FsmBool : NamedVariable
    {
        public bool Value { get; set; }
        public static implicit operator FsmBool(bool value) => new FsmBool { Value = value };
    }

    public class FsmFloat : NamedVariable
    {
        public float Value { get; set; }
        public static implicit operator FsmFloat(float value) => new FsmFloat { Value = value };
    }

    public class FsmInt : NamedVariable
    {
        public int Value { get; set; }
        public static implicit operator FsmInt(int value) => new FsmInt { Value = value };
    }

    public class FsmString : NamedVariable { public string Value { get; set; } }
    public class FsmVector2 : NamedVariable { public Vector2 Value { get; set; } }
    public class FsmVector3 : NamedVariable { public Vector3 Value { get; set; } }
    public class FsmGameObject : NamedVariable { public GameObject Value { get; set; } }
    public class FsmObject : NamedVariable { public UnityEngine.Object Value { get; set; } }

    public class FsmArray : NamedVariable
    {
        public object[] Values { get; set; } = new object[0];
        public int Length => Values.Length;
        public object Get(int index) => Values[index];
    }

    /// <summary>An event by name; the machine's transitions are keyed by this name.</summary>
    public class FsmEvent
    {
        public string Name { get; }
        public FsmEvent(string name) { Name = name; }
    }

    /// <summary>The owner of the machine, or a given GameObject.</summary>
    public class FsmOwnerDefault
    {
        public OwnerDefaultOption OwnerOption { get; set; }
        public FsmGameObject GameObject { get; set; } = new FsmGameObject();
    }
}
