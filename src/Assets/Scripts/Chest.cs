/*
 * A chest whose quality decides its sprite, its open animation and its loot. getInstance spawns
 * the prefab, rolls a quality when given Unknown, and sets the sprite and animator to match.
 * initContent later fills the chest through generateContentByQuality, which calls the inherited
 * generate helpers and ends with setupContents. open hands off to the base class first; only on
 * success does it play the sound, start the animation, count the chest in GameData and notify the
 * adventure scene.
 */
using UnityEngine;

using DG.Tweening;

public class Chest : OpenableObject {
	/// <summary>
	/// Unknown means no quality has been chosen yet; getInstance replaces it with a rolled one.
	/// </summary>
	public enum Quality {
		Unknown,
		Normal,
		Magic,
		Rare,
		Epic
	}
	public Quality quality = Quality.Unknown;
    /// <summary>
    /// Percent chances, used either with a 0–99 roll or with MyUtils.chance.
    /// </summary>
    public const int QUALITY_EPIC_CHANCE = 10;
    public const int QUALITY_RARE_CHANCE = 20;
    public const int QUALITY_MAGIC_CHANCE = 30;
    public const int CONTAIN_RECIPE_CHANCE = 40;
    public const int CONTAIN_RECIPE_CHANCE_PER_QUALITY = 10;
    public const int CONTAIN_GEM_CHANCE_RARE = 15;
    public const int CONTAIN_GEM_CHANCE_EPIC = 25;
    public const int CONTAIN_GEM_CHANCE_MAGIC_STEAM = 25;
    public const int CONTAIN_GEM_CHANCE_RARE_STEAM = 50;
    public const int CONTAIN_GEM_CHANCE_EPIC_STEAM = 100;
    public const int AVG_CONTENT_COUNT = 12;

    public Chest() {

	}


	#region -------------- static functions ------------
	public static Chest getInstance(MyScene aScene, Quality aQuality) {

		GameObject prefab = Resources.Load("Prefabs/Chest", typeof(GameObject)) as GameObject;
		if(prefab != null) {
			GameObject sprObj = (GameObject)GameObject.Instantiate(prefab);
            sprObj.name = "Chest";
            Chest spr = (Chest)sprObj.GetComponent<Chest>();
            spr.advScene = AdventureScene.instance;
            spr.scene = aScene;
			spr.quality = aQuality;
			// A quality passed in is kept, so callers can force a chest type; only Unknown is
			// rolled.
			if(spr.quality == Quality.Unknown) {
				spr.decideQuality();
			}

			// Runs only after the quality is final, because both the sprite name and the clip name
			// are built from it.
			spr.initSpriteAndAnimator();

            return spr;
		}
        return null;		
	}

	private void initSpriteAndAnimator() {
		
		// sprite
		string pieceStr = "a";
		// Maps quality to a letter suffix, Normal "a" up to Epic "d". Rare, for example, gives
		// chest_c_1 and open_chest_c. Unknown keeps "a" and logs a warning.
		switch (this.quality) {
		case Quality.Normal: pieceStr = "a"; break;
		case Quality.Magic: pieceStr = "b"; break;
		case Quality.Rare: pieceStr = "c"; break;
		case Quality.Epic: pieceStr = "d"; break;
		default:
            MyObject.logWarning("cannot find matched quality... " + this.quality);
			break;
		}

        string spriteName = "chest_" + pieceStr + "_1";
		changeSprite(spriteName);


        // animator
        string filename = "open_chest_" + pieceStr;
		changeAnimator(filename);

	}

	override public void initContent() {
		generateContentByQuality();

	}

	#endregion

	private void changeSprite(string spriteName) {

        Sprite newSpr = MyUtils.getSpriteFromSheet(spriteName, null);
        if (newSpr != null) {            
            MyUtils.changeSprite(this, newSpr);
		} else {
            MyObject.logError("cannot find the sprite...");
		}


	}

	private void changeAnimator (string filename) {
		Animator aCarrier = this.GetComponent<Animator>(); 
		// Wraps the shared chest controller in an override that swaps its open_chest_a clip for
		// this quality's clip. All qualities therefore share one state machine.
		RuntimeAnimatorController origController  = Resources.Load("Animations/AnimController/chest-anim", typeof(RuntimeAnimatorController)) as RuntimeAnimatorController;
		
		AnimatorOverrideController aoc  = new AnimatorOverrideController();
		aoc.runtimeAnimatorController = origController;
		aoc["open_chest_a"] = Resources.Load("Animations/"+filename, typeof(AnimationClip)) as AnimationClip;
		
		aCarrier.runtimeAnimatorController = aoc;
	}

	private void decideQuality() {
		// Rolls 0–99 against thresholds 10, 30 and 60. 0–9 gives Epic (10%), 10–29 Rare (20%),
		// 30–59 Magic (30%) and 60–99 Normal (40%).
		int ra = MyUtils.randomInt(100);
        if (ra < QUALITY_EPIC_CHANCE) {
            quality = Quality.Epic;
        } else if (ra < QUALITY_MAGIC_CHANCE) {
            quality = Quality.Rare;
        } else if (ra < QUALITY_MAGIC_CHANCE + 30) {
            quality = Quality.Magic;
        } else {
            quality = Quality.Normal;
        }
	}

	private void generateContentByQuality() {
		// One roll is reused: it picks the resource mix for Normal and Magic, and the item grade
		// for Rare and Epic.
		int ra = MyUtils.randomInt(100);
		
        int avg = AVG_CONTENT_COUNT;
		switch (quality) {
        case Quality.Normal: {
                // A roll of 0–32 gives wood, 33–65 ore and 66–99 herbs, each in AVG_CONTENT_COUNT
                // (12).
                if (ra < 33) {
                    this.generateWoods(avg);
                }
                else if (ra < 66) {
                    this.generateOres(avg);
                }
                else {
                    this.generateHerbs(avg);
                }
                if (MyUtils.chance(CONTAIN_RECIPE_CHANCE)) {
                    this.generateRecipe();
                }
            }
            break;
        case Quality.Magic: {
                if (ra < 33) {
                    this.generateWoods(avg);
                    this.generateOres(avg);
                }
                else if (ra < 66) {
                    this.generateOres(avg);
                    this.generateHerbs(avg);
                }
                else {
                    this.generateHerbs(avg);
                    this.generateWoods(avg);
                }
                // The recipe chance for Magic works out to 50 percent.
                if (MyUtils.chance(CONTAIN_GEM_CHANCE_RARE_STEAM)) {
                    this.generateRecipe();
                }

                // Magic chests get a gem only on Steam, at 25 percent; on other platforms the
                // chance is 0.
                int chance = GameManager.isPlatformSteam() ? CONTAIN_GEM_CHANCE_MAGIC_STEAM : 0;
                if (MyUtils.chance(chance)) {
                    this.generateGems(1);
                }
            }
            break;
        case Quality.Rare: {
                this.generateWoods(avg);
                this.generateOres(avg);
                this.generateHerbs(avg);
                this.generateGolds(2);
                // A roll below 50 gives Qlt1, otherwise Qlt2. The recipe chance is 40 + 10·2 = 60,
                // and the gem chance is 50 on Steam, else 15.
                Item.Quality itemQuality = ra < CONTAIN_GEM_CHANCE_RARE_STEAM ? Item.Quality.Qlt1 : Item.Quality.Qlt2;
                this.genrateItem(itemQuality);
                if (MyUtils.chance(CONTAIN_RECIPE_CHANCE + CONTAIN_RECIPE_CHANCE_PER_QUALITY * 2)) {
                    this.generateRecipe();
                }

                int chance = GameManager.isPlatformSteam() ? CONTAIN_GEM_CHANCE_RARE_STEAM : CONTAIN_GEM_CHANCE_RARE;
                if (MyUtils.chance(chance)) {
                    this.generateGems(1);
                }                
            }
            break;
        case Quality.Epic: {
                this.generateWoods(avg);
                this.generateOres(avg);
                this.generateHerbs(avg);
                this.generateGolds(3);
                // The same split gives Qlt3 or Qlt4. The recipe chance is 70, and two gems come at
                // 100 percent on Steam (always), else 25.
                Item.Quality itemQuality = ra < CONTAIN_GEM_CHANCE_RARE_STEAM ? Item.Quality.Qlt3 : Item.Quality.Qlt4;
                this.genrateItem(itemQuality);
                if (MyUtils.chance(CONTAIN_RECIPE_CHANCE + CONTAIN_RECIPE_CHANCE_PER_QUALITY * 3)) {
                    this.generateRecipe();
                }
                int chance = GameManager.isPlatformSteam() ? CONTAIN_GEM_CHANCE_EPIC_STEAM : CONTAIN_GEM_CHANCE_EPIC;
                if (MyUtils.chance(chance)) {
                    this.generateGems(2);
                }          
            }
            break;
        }

        // Runs for every quality, including Unknown, where nothing was generated.
        setupContents();
    }

	override public bool open(bool bAutoDestroy=true) {
		// The base always receives true, whatever bAutoDestroy holds. The effects below run only
		// when the base reports the chest opened; otherwise false is passed on.
		if(base.open(true)) {
			SoundManager.play("open_chest");


            Animator anim = this.GetComponent<Animator>();
            // The animator is only enabled here, so the open clip starts at the moment of opening.
            if (anim != null) {
                anim.enabled = true;
            }

			switch (quality) {
			case Quality.Normal:
                    GameData.instance.totalOpenedNormalChests++;
                    break;
			case Quality.Magic:
                    GameData.instance.totalOpenedMagicChests++;
                    break;
			case Quality.Rare:
                    GameData.instance.totalOpenedRareChests++;
                    break;
			case Quality.Epic:
                    GameData.instance.totalOpenedEpicChests++;
                    break;
			}

            // Relies on advScene being set, as getInstance does.
            this.advScene.chestDidOpen(this);

			return true;
		}
		return false;
	}

    override protected void afterJump() {
        base.afterJump();

        // A PolyNavAgent, if the chest has one, is enabled only once the landing jump has
        // finished.
        PolyNavAgent agent = GetComponent<PolyNavAgent>();
        if (agent != null) 
        {
            agent.enabled = true;
        }
    }


}
