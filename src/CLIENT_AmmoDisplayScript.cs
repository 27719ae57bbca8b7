/*
 * Each frame, after other scripts have updated, this shows the local player's current weapon on
 * the HUD: its ammo sprite, current/magazine count, and an icon rotation that tracks reload
 * progress. The data comes from CLIENT_ClientManager.Instance.pls, and the method returns early
 * while there is no player or weapon.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CLIENT_AmmoDisplayScript : MonoBehaviour
{ 
     public static CLIENT_AmmoDisplayScript Instance;

     [SerializeField] private TextMeshProUGUI text;
     [SerializeField] private Image image;

     private void Awake()
     {
          Instance = this;
     }

     private void LateUpdate()
     {
          PLAYER_PlayerScript pls = CLIENT_ClientManager.Instance.pls;
          if (pls == null) return;
          if (pls.weapon() == null) return;
          
          updateWeaponInformation(pls.weapon().ammoType);
          updateText(pls.weapon().currentAmmo, pls.weapon().wv_magazineSize);
          // Casting the ticks to float makes this a float division, so 15 of 30 ticks gives 180
          // degrees instead of 0.
          image.rectTransform.localRotation = Quaternion.Euler(new Vector3(0, 0, (360f*((float)pls.weapon().reloadDelayTicks/pls.weapon().wv_reloadSpeed))));
     }

     public void updateWeaponInformation(Sprite newAmmoTypeSprite)
     {
          image.sprite = newAmmoTypeSprite; 
     }

     public void updateText(int current, int max)
     {
          text.text = current + "/" + max;
     }
}
