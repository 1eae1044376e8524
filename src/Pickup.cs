/*
 * Applies one collectible's effect when interacted with, then destroys the object. Flowers restore
 * 10, 20 or 30 health. Other effects set save flags or call upgrade methods on the player, and
 * unlockPortal fires whatever the effect.
 */
using UnityEngine;

public class Pickup : Interactable {

    GameStatus game;
    Munu player;

    public Effect effect;
    public bool unlockPortal;

    void Start() {
        game = FindObjectOfType<GameStatus>();
        player = FindObjectOfType<Munu>();
    }

    public override void Interact(Transform interactor) {

        if (unlockPortal) {
            game.unlockPortal();
        }
        int health = 0;
        if(effect == Effect.POPPY) {
            health = 10;
        }
        if (effect == Effect.AMANITA) {
            health = 20;
        }
        if (effect == Effect.MOREL) {
            health = 30;
        }
        
        if(health != 0) {
            game.save.flowers++;
            // Health that would go past the maximum spills into herbs. With max 100, value 95 and
            // a 20-point amanita, health becomes 100 and herbs gain 20 - 100 + 95 = 15.
            if (player.health.value < player.health.maxValue - health) {
                player.health.value += health;
            } else {
                player.herbs.value += health - player.health.maxValue + player.health.value;
                player.health.value = player.health.maxValue;
            }
        }
        if(effect == Effect.UNLOCK_ANOMALY) {
            game.save.anomaly = true;
        }
        if(effect == Effect.UPGRADE_HEALTH) {
            player.UpgradeHealth();
        }
        if(effect == Effect.UPGRADE_HERBS) {
            player.UpgradeHerbs();
        }
        if(effect == Effect.UNLOCK_DODGE) {
            game.save.dodge = true;
        }
        if(effect == Effect.UNLOCK_PARRY) {
            game.save.parry = true;
        }
        if(effect == Effect.UNLOCK_HOLSTER) {
            game.save.holster = true;
        }
        if(effect == Effect.UNLOCK_QUIVER) {
            game.save.quiver = true;
            player.UnlockQuiver();
        }
        // Every effect is used up on the first interaction, because the object is removed right
        // afterward.
        Destroy(gameObject);

    }
}
