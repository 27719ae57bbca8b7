/*
 * Holds the client's x and y sensitivity and global volume, persisted in PlayerPrefs under the
 * keys xSens, ySens and globalVolume. Start reads them into the cv_ fields. LoadSettings pushes
 * those cached values into the ss_ UI helpers, and SaveSettings pulls the helpers' values back,
 * caches them and writes them to PlayerPrefs. The typed getters treat a zero or empty stored value
 * as missing and store a default before reading.
 */
using System;
using Unity.Collections;
using UnityEngine;

public class CLIENT_ClientSettingsScript : MonoBehaviour
{
    public CLIENT_SettingHelperIndividualScript ss_xSens;
    [ReadOnly] public float cv_xSens;
    public CLIENT_SettingHelperIndividualScript ss_ySens;
    [ReadOnly] public float cv_ySens;
    public CLIENT_SettingHelperIndividualScript ss_globalVolume;
    [ReadOnly] public float cv_globalVolume;
    public bool cv_hitMarkersEnabled;

    public static CLIENT_ClientSettingsScript Instance;

    private void Awake()
    {
        Instance = this;
    }

    public void ChangeSettings(string symbol, float value)
    {
        PlayerPrefs.SetFloat(symbol, 0);
    }

    void Start()
    {
        cv_xSens = f_getValue("xSens");
        cv_ySens = f_getValue("ySens");
        cv_globalVolume = f_getValue("globalVolume");
    }

    public void LoadSettings()
    {
        ss_xSens.setValue(cv_xSens);
        ss_ySens.setValue(cv_ySens);
        ss_globalVolume.setValue(cv_globalVolume);
    }

    public void SaveSettings()
    {
        cv_xSens = ss_xSens.Value;
        cv_ySens = ss_ySens.Value;
        cv_globalVolume = ss_globalVolume.Value;
        
        PlayerPrefs.SetFloat("xSens", cv_xSens);
        PlayerPrefs.SetFloat("ySens", cv_ySens);
        PlayerPrefs.SetFloat("globalVolume", cv_globalVolume);
    }

    public float f_getValue(string symbol)
    {
        // PlayerPrefs returns 0 for an absent key, so an absent key and a saved 0 are both
        // replaced by 1, and 1 is returned.
        if (PlayerPrefs.GetFloat(symbol).Equals(0f))
        {
            Debug.LogWarning("No saved value found for cv_"+symbol + $"! You may safely ignore this warning if this is your first time launching the game since downloading it or after downloading an update");
            PlayerPrefs.SetFloat(symbol, 1f);
        }
        return PlayerPrefs.GetFloat(symbol);
        
    }

    public int i_getValue(string symbol)
    {
        if (PlayerPrefs.GetInt(symbol).Equals(0))
        {
            PlayerPrefs.SetInt(symbol, 1);
        }
        return PlayerPrefs.GetInt(symbol);
        
    }

    public string s_getValue(string symbol)
    {
        // A null or empty stored string is replaced with the placeholder "baseString" before it is
        // read back.
        if (string.IsNullOrEmpty(PlayerPrefs.GetString(symbol)))
        {
            PlayerPrefs.SetString(symbol, "baseString");
        }
        return PlayerPrefs.GetString(symbol);
    }
}
