// Page prefabs as the scenes and prefabs hold them, with blank art: a page's controller with a child for each of
// its buttons, texts, images, toggles, input fields and scroll parts, kept (active) under the start's inactive
// prefab holder, as assets are.
using System;
using System.Reflection;
using I2.Loc;
using RALRENOR;
using RALRENOR.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class Pages
{
    // A page prefab under the holder, its UI fields filled in.
    public static T Prefab<T>(string name, Transform holder) where T : Component
    {
        var go = new GameObject(name);
        // Passing false keeps the local position, so the part sits at its parent's origin.
        go.transform.SetParent(holder, false);
        var controller = go.AddComponent<T>();
        FillUiFields(controller);
        return controller;
    }

    // A child of the page with a RectTransform and the component.
    public static T UiPart<T>(Component parent, string name) where T : Component
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        go.AddComponent<RectTransform>();
        // When T is RectTransform the part already has one from the line above. That one is
        // returned rather than a second being added.
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }

    private static readonly Type[] s_uiPartTypes =
    {
        typeof(Button), typeof(TextMeshProUGUI), typeof(Image), typeof(Toggle), typeof(RectTransform), typeof(TMP_InputField),
        typeof(Scrollbar), typeof(ScrollRect), typeof(ScrollbarIncrementer), typeof(LocalizationParamsManager),
    };

    // Each public field of a UI part's type that is still empty gets a child of that name holding the part.
    public static void FillUiFields(Component component)
    {
        foreach (FieldInfo field in component.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            object value = field.GetValue(component);
            // A field that is already set is kept, so a second call fills only gaps. A destroyed
            // Unity object tests false and counts as empty.
            if (value != null && !(value is UnityEngine.Object && !(UnityEngine.Object)value))
                continue;
            // TMP_Text is abstract, so such fields get its UI form, TextMeshProUGUI.
            var type = field.FieldType == typeof(TMP_Text) ? typeof(TextMeshProUGUI) : field.FieldType;
            if (Array.IndexOf(s_uiPartTypes, type) >= 0)
            {
                var part = UiPart<RectTransform>(component, field.Name);
                // For a RectTransform field the part's own RectTransform is taken. Every other
                // type is added to the part.
                var filled = part.GetComponent(type) ?? part.gameObject.AddComponent(type);
                field.SetValue(component, filled);
                // The new part's own public fields are filled in the same way.
                FillUiFields(filled);
                if (filled is Button)
                    ((Button)filled).targetGraphic = part.gameObject.AddComponent<Image>();
                if (filled is ScrollRect)
                    ((ScrollRect)filled).content = UiPart<RectTransform>(filled, "Content");
            }
            else if (type == typeof(UIColorPalette))
            {
                // Each palette field gets its own new palette.
                field.SetValue(component, ScriptableObject.CreateInstance<UIColorPalette>());
            }
        }
    }
}
