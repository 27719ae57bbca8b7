/*
 * Links a slider and a text field to one setting value. The base class just stores Value. The
 * slider subclass maps the slider's 0..1 position to low..high, either on a log scale or linearly.
 * Its LateUpdate reads the text field back each frame, so a typed number moves the slider and
 * unparsable text is reset to Value.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Unity.Collections;

public class CLIENT_SettingHelperIndividualScript : MonoBehaviour
{
    public string symbol;
    [ReadOnly] public float Value;

    public virtual void setValue(float newValue)
    {
        Value = newValue;
    }
}

public class CLIENT_SliderHelperScript : CLIENT_SettingHelperIndividualScript
{
    public Slider _slider;
    public TMP_InputField _inputField;

    public bool isExponential = true;

    private float exponentialSliderPower;

    public float low = 0.1f, high = 10f;

    private void Awake()
    {
        if (isExponential)
        {
            // This is computed once here, so low and high must be set before Awake; with 0.1..10
            // it is 2.
            exponentialSliderPower = Mathf.Log10(high / low);
        }
        
    }

    public void onSliderChange()
    {
        if (isExponential)
        {
            // Example: slider 0.5 with power 2 gives 0.1*10^1 = 1, while the linear mapping gives
            // 0.1+0.5*9.9 = 5.05 for the same position.
            Value = low * Mathf.Pow(10f, _slider.value * exponentialSliderPower);
        }
        else
        {
            Value = low + _slider.value * (high - low);
        }
        _inputField.text = Value.ToString();
    }
    
    

    private void LateUpdate()
    {
        
            if (float.TryParse(_inputField.text, out float value))
            {
                Value = value;
                if (isExponential)
                {
                    _slider.value = Mathf.Log10(Value / low) / exponentialSliderPower;
                }
                else
                {
                    _slider.value = (Value - low) / (high - low);
                }
            }
            else
            {
                _inputField.text = Value.ToString();
            }
        
    }
    public override void setValue(float newValue)
    {
        base.setValue(newValue);
        // Same mapping as typed text in LateUpdate: with the default 0.1..10 log range, 1 maps to 0.5.
        _slider.value = isExponential ? Mathf.Log10(Value / low) / exponentialSliderPower : (Value - low) / (high - low);
    }
}
