// Stand-in for Odin Inspector's drawer API (OdinDrawer, OdinAttributeDrawer<>, value entries, ValueResolver).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Sirenix.OdinInspector.Editor
{
    /// <summary>A drawer in a property's chain; CallNextDrawer draws the rest of the chain (at its end the default control).</summary>
    public abstract class OdinDrawer
    {
        internal int ChainIndex;
        bool initialized;

        public InspectorProperty Property { get; internal set; }

        protected virtual void Initialize()
        {
        }

        protected virtual void DrawPropertyLayout(GUIContent label)
        {
            CallNextDrawer(label);
        }

        protected bool CallNextDrawer(GUIContent label)
        {
            Property.DrawChain(ChainIndex + 1, label);
            // CallNextDrawer always reports true here, because past the last drawer DrawChain
            // falls back to the default control. Odin returns false when no drawer follows.
            return true;
        }

        internal void Draw(GUIContent label)
        {
            if (!initialized)
            {
                initialized = true;
                Initialize();
            }
            DrawPropertyLayout(label);
        }

        internal virtual void Bind(InspectorProperty property, Attribute attribute)
        {
            Property = property;
        }

        // Drawer types found in the loaded assemblies, by the attribute type they draw.
        static readonly List<(Type attribute, Type value, Type drawer)> Found = new List<(Type, Type, Type)>();
        static int scannedAssemblies;

        /// <summary>New drawers for a member: one per attribute that has an OdinAttributeDrawer (with a fitting value type).</summary>
        internal static List<OdinDrawer> For(InspectorProperty property)
        {
            Scan();
            var drawers = new List<OdinDrawer>();
            // Drawers come in the order of the member's attributes, then in scan order, with no
            // sorting. Odin orders a chain by DrawerPriority, which this stub never reads.
            foreach (var attribute in property.Attributes)
            {
                foreach (var (attributeType, valueType, drawerType) in Found)
                {
                    if (!attributeType.IsInstanceOfType(attribute))
                        continue;
                    if (valueType != null && (property.ValueType == null || !valueType.IsAssignableFrom(property.ValueType)))
                        continue;
                    var drawer = (OdinDrawer)Activator.CreateInstance(drawerType, true);
                    drawer.Bind(property, attribute);
                    drawers.Add(drawer);
                }
            }
            return drawers;
        }

        static void Scan()
        {
            var assemblies = AppDomain.CurrentDomain.GetAssemblies();
            lock (Found)
            {
                if (assemblies.Length == scannedAssemblies)
                    return;
                scannedAssemblies = assemblies.Length;
                Found.Clear();
                foreach (var assembly in assemblies)
                {
                    if (assembly.IsDynamic || !assembly.GetReferencedAssemblies().Any(a => a.Name == typeof(OdinDrawer).Assembly.GetName().Name))
                        continue;
                    Type[] types;
                    try
                    {
                        types = assembly.GetTypes();
                    }
                    catch (ReflectionTypeLoadException e)
                    {
                        types = e.Types.Where(t => t != null).ToArray();
                    }
                    // Only subclasses of OdinAttributeDrawer are registered. Odin also chains
                    // value drawers and group drawers chosen by type, and this stub never finds
                    // those.
                    foreach (var type in types.Where(t => !t.IsAbstract && !t.ContainsGenericParameters && typeof(OdinDrawer).IsAssignableFrom(t)))
                    {
                        for (var b = type.BaseType; b != null; b = b.BaseType)
                        {
                            if (!b.IsGenericType)
                                continue;
                            var def = b.GetGenericTypeDefinition();
                            if (def == typeof(OdinAttributeDrawer<,>))
                            {
                                Found.Add((b.GetGenericArguments()[0], b.GetGenericArguments()[1], type));
                                break;
                            }
                            if (def == typeof(OdinAttributeDrawer<>))
                            {
                                Found.Add((b.GetGenericArguments()[0], null, type));
                                break;
                            }
                        }
                    }
                }
            }
        }
    }

    public abstract class OdinAttributeDrawer<TAttribute> : OdinDrawer where TAttribute : Attribute
    {
        public TAttribute Attribute { get; private set; }

        internal override void Bind(InspectorProperty property, Attribute attribute)
        {
            base.Bind(property, attribute);
            Attribute = (TAttribute)attribute;
        }
    }

    public abstract class OdinAttributeDrawer<TAttribute, TValue> : OdinAttributeDrawer<TAttribute> where TAttribute : Attribute
    {
        public IPropertyValueEntry<TValue> ValueEntry { get; private set; }

        internal override void Bind(InspectorProperty property, Attribute attribute)
        {
            base.Bind(property, attribute);
            ValueEntry = new PropertyValueEntry<TValue>(property);
        }
    }

    /// <summary>
    /// Odin's value entries carry more members, such as the values of every selected object, a
    /// weakly typed value and change events. This one has only SmartValue.
    /// </summary>
    public interface IPropertyValueEntry<TValue>
    {
        TValue SmartValue { get; set; }
    }

    /// <summary>A property's value: reading gets the member, writing sets it (and runs OnValueChanged) when it differs.</summary>
    public class PropertyValueEntry<TValue> : IPropertyValueEntry<TValue>
    {
        readonly InspectorProperty property;

        public PropertyValueEntry(InspectorProperty property)
        {
            this.property = property;
        }

        public TValue SmartValue
        {
            get => property.GetValue() is TValue v ? v : default;
            set => property.SetValue(value);
        }
    }
}

namespace Sirenix.OdinInspector.Editor.ValueResolvers
{
    /// <summary>Resolves a string ("@expression", member name, or literal for strings) against a property's owner.</summary>
    public abstract class ValueResolver
    {
        public InspectorProperty Property { get; protected set; }
        public string Text { get; protected set; }

        public static ValueResolver<T> Get<T>(InspectorProperty property, string resolvedString)
        {
            return new ValueResolver<T>(property, resolvedString);
        }
    }

    public class ValueResolver<T> : ValueResolver
    {
        public ValueResolver(InspectorProperty property, string text)
        {
            Property = property;
            Text = text;
        }

        /// <summary>The value now (selection index: Odin's multi-selection; one target here).</summary>
        public T GetValue(int selectionIndex = 0)
        {
            try
            {
                var value = MemberAccess.Resolve(Property.ParentValue, Text, typeof(T));
                if (value is T t)
                    return t;
                if (value == null)
                    return default;
                return (T)Convert.ChangeType(value, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception e)
            {
                // A failed resolve is logged and gives the default on every call. Odin instead
                // keeps the error on the resolver (HasError, ErrorMessage) and draws it in the
                // inspector.
                Debug.LogError($"Odin: cannot resolve '{Text}' on {Property.ParentValue?.GetType().Name}: {e.Message}");
                return default;
            }
        }
    }
}
