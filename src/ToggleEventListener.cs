/*
 * Forwards a Toggle's value changes to a Lua function, passing this GameObject and the new bool.
 * Awake runs before OnEnable, so the Toggle is cached before the listener is attached. Because the
 * listener is added in OnEnable and removed in OnDisable, a disabled object never reports and
 * re-enabling never adds a second listener.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;  
using LuaInterface;

[RequireComponent(typeof(Toggle))]
public class ToggleEventListener: MonoBehaviour
{
    private Toggle _toggle;
    public LuaFunction OnValueChange;

    void Awake()
    {
        _toggle = GetComponent<Toggle>();
    }

    void OnEnable()
    {
        if(_toggle != null)
        {
            _toggle.onValueChanged.AddListener(ToggleValueChanged);
        }
    }

    void OnDisable()
    {
        if(_toggle != null)
        {
            _toggle.onValueChanged.RemoveListener(ToggleValueChanged);
        }
    }

    private void ToggleValueChanged(bool value)
    {
        if (OnValueChange != null)
        {
            OnValueChange.Call(gameObject, value);
        }
    }

}
