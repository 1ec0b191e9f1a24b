/*
 * Replaces the sprite or TextMeshPro font on this object with the matching asset held by
 * ResourceManager.instance, chosen by the resource field. UpdateResource runs each time the
 * component is enabled. Each resource value is tested in turn, and a branch applies only when that
 * asset is assigned, so a missing asset leaves the current sprite or font untouched. Most values
 * target an Image and the cursor parts target a SpriteRenderer. Hit, key and caps sprites go to
 * whichever of the two the object carries.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ChangeResource : MonoBehaviour
{
    /// <summary>
    /// Unity serializes an enum field as its integer value, so inserting or reordering members
    /// shifts what already configured components point to; new members belong at the end.
    /// </summary>
    public enum Resource
    {
        typo,
        jam,
        underscore,
        typoGradient,
        jamGradient,
        underscoreGradient,
        button,
        cursorBase,
        cursorOutline,
        perfectHit,
        goodHit,
        missedHit,
        lightFont,
        boldFont,
        gameplayFont,
        apply,
        arrow,
        audio,
        background,
        delete,
        discord,
        display,
        edit,
        export,
        file_explorer,
        gear,
        heart,
        info,
        list,
        loading_circle,
        map_difficulty,
        menu,
        preset,
        quit,
        refresh,
        retry,
        theme,
        add,
        noteSprite,
        noteFont,
        caps,
        enter,
        space,
        capsLock
    }
    /// <summary>
    /// Selects the single asset that UpdateResource applies to this object.
    /// </summary>
    public Resource resource;

    private void OnEnable()
    {
        // Runs on every enable, so reactivating a disabled object picks up the current assets.
        UpdateResource();
    }

    /// <summary>
    /// Public, so it can be called directly to reapply assets without toggling the object.
    /// </summary>
    public void UpdateResource()
    {
        // With no ResourceManager instance yet, the object keeps its existing sprite or font.
        if (ResourceManager.instance == null)
        {
            return;
        }

        ResourceManager rm = ResourceManager.instance;

        // Each test uses Unity's object truth check, which is false for an unassigned or destroyed
        // asset, so only a present asset replaces the current one.
        if (resource == Resource.typo && rm.typoSprite)
                GetComponent<Image>().sprite = rm.typoSprite;
        if (resource == Resource.jam && rm.jamSprite)
            GetComponent<Image>().sprite = rm.jamSprite;
        if (resource == Resource.underscore && rm.underscoreSprite)
            GetComponent<Image>().sprite = rm.underscoreSprite;

        if (resource == Resource.typoGradient && rm.typoGradientSprite)
            GetComponent<Image>().sprite = rm.typoGradientSprite;
        if (resource == Resource.jamGradient && rm.jamGradientSprite)
            GetComponent<Image>().sprite = rm.jamGradientSprite;
        if (resource == Resource.underscoreGradient && rm.underscoreGradientSprite)
            GetComponent<Image>().sprite = rm.underscoreGradientSprite;

        if (resource == Resource.button && rm.buttonSprite)
            GetComponent<Image>().sprite = rm.buttonSprite;

        // The cursor sprites go to a SpriteRenderer, so an object set to these values needs one.
        if (resource == Resource.cursorBase && rm.cursorBaseSprite)
            GetComponent<SpriteRenderer>().sprite = rm.cursorBaseSprite;
        if (resource == Resource.cursorOutline && rm.cursorOutlineSprite)
            GetComponent<SpriteRenderer>().sprite = rm.cursorOutlineSprite;

        // Hit sprites work on either renderer type; if the object has both a SpriteRenderer and an
        // Image, both receive the sprite.
        if (GetComponent<SpriteRenderer>() != null)
        {
            if (resource == Resource.perfectHit && rm.perfectHitSprite)
                GetComponent<SpriteRenderer>().sprite = rm.perfectHitSprite;
            if (resource == Resource.goodHit && rm.goodHitSprite)
                GetComponent<SpriteRenderer>().sprite = rm.goodHitSprite;
            if (resource == Resource.missedHit && rm.missedHitSprite)
                GetComponent<SpriteRenderer>().sprite = rm.missedHitSprite;
        }

        if (GetComponent<Image>() != null)
        {
            if (resource == Resource.perfectHit && rm.perfectHitSprite)
                GetComponent<Image>().sprite = rm.perfectHitSprite;
            if (resource == Resource.goodHit && rm.goodHitSprite)
                GetComponent<Image>().sprite = rm.goodHitSprite;
            if (resource == Resource.missedHit && rm.missedHitSprite)
                GetComponent<Image>().sprite = rm.missedHitSprite;
        }

        // Font values need a TMP_Text component and swap its font asset rather than a sprite.
        if (resource == Resource.lightFont && rm.lightFont)
            GetComponent<TMP_Text>().font = rm.lightFont;
        if (resource == Resource.boldFont && rm.boldFont)
            GetComponent<TMP_Text>().font = rm.boldFont;
        if (resource == Resource.gameplayFont && rm.gameplayFont)
            GetComponent<TMP_Text>().font = rm.gameplayFont;
        // noteFont is handled here with the other fonts, apart from noteSprite at the end.
        if (resource == Resource.noteFont && rm.noteFont)
            GetComponent<TMP_Text>().font = rm.noteFont;


        // Icon values all write to an Image component.
        if (resource == Resource.apply && rm.applySprite)
            GetComponent<Image>().sprite = rm.applySprite;
        if (resource == Resource.arrow && rm.arrowSprite)
            GetComponent<Image>().sprite = rm.arrowSprite;
        if (resource == Resource.audio && rm.audioSprite)
            GetComponent<Image>().sprite = rm.audioSprite;
        if (resource == Resource.background && rm.backgroundSprite)
            GetComponent<Image>().sprite = rm.backgroundSprite;
        if (resource == Resource.delete && rm.deleteSprite)
            GetComponent<Image>().sprite = rm.deleteSprite;
        if (resource == Resource.discord && rm.discordSprite)
            GetComponent<Image>().sprite = rm.discordSprite;
        if (resource == Resource.display && rm.displaySprite)
            GetComponent<Image>().sprite = rm.displaySprite;
        if (resource == Resource.edit && rm.editSprite)
            GetComponent<Image>().sprite = rm.editSprite;
        if (resource == Resource.export && rm.exportSprite)
            GetComponent<Image>().sprite = rm.exportSprite;
        // Some enum names differ from the manager field they read, e.g. file_explorer reads
        // fileSprite and loading_circle reads loadingSprite.
        if (resource == Resource.file_explorer && rm.fileSprite)
            GetComponent<Image>().sprite = rm.fileSprite;
        if (resource == Resource.gear && rm.gearSprite)
            GetComponent<Image>().sprite = rm.gearSprite;
        if (resource == Resource.heart && rm.heartSprite)
            GetComponent<Image>().sprite = rm.heartSprite;
        if (resource == Resource.info && rm.infoSprite)
            GetComponent<Image>().sprite = rm.infoSprite;
        if (resource == Resource.list && rm.listSprite)
            GetComponent<Image>().sprite = rm.listSprite;
        if (resource == Resource.loading_circle && rm.loadingSprite)
            GetComponent<Image>().sprite = rm.loadingSprite;
        if (resource == Resource.map_difficulty && rm.difficultySprite)
            GetComponent<Image>().sprite = rm.difficultySprite;
        if (resource == Resource.menu && rm.menuSprite)
            GetComponent<Image>().sprite = rm.menuSprite;
        if (resource == Resource.preset && rm.presetSprite)
            GetComponent<Image>().sprite = rm.presetSprite;
        if (resource == Resource.quit && rm.quitSprite)
            GetComponent<Image>().sprite = rm.quitSprite;
        if (resource == Resource.refresh && rm.refreshSprite)
            GetComponent<Image>().sprite = rm.refreshSprite;
        if (resource == Resource.retry && rm.retrySprite)
            GetComponent<Image>().sprite = rm.retrySprite;
        if (resource == Resource.theme && rm.themeSprite)
            GetComponent<Image>().sprite = rm.themeSprite;
        if (resource == Resource.add && rm.addSprite)
            GetComponent<Image>().sprite = rm.addSprite;

        // Caps is checked against each renderer separately, giving the same either-or-both
        // behaviour as the hit sprites.
        if (GetComponent<SpriteRenderer>() != null && resource == Resource.caps && rm.capsSprite)
            GetComponent<SpriteRenderer>().sprite = rm.capsSprite;
        if (GetComponent<Image>() != null && resource == Resource.caps && rm.capsSprite)
            GetComponent<Image>().sprite = rm.capsSprite;

        // Enter, space and capsLock follow the same pattern: the SpriteRenderer block runs first,
        // then the Image block, so an object with both gets the sprite on each.
        if (GetComponent<SpriteRenderer>() != null)
        {
            if (resource == Resource.enter && rm.enterSprite)
                GetComponent<SpriteRenderer>().sprite = rm.enterSprite;
            if (resource == Resource.space && rm.spaceSprite)
                GetComponent<SpriteRenderer>().sprite = rm.spaceSprite;
            if (resource == Resource.capsLock && rm.capsLockSprite)
                GetComponent<SpriteRenderer>().sprite = rm.capsLockSprite;
        }

        if (GetComponent<Image>() != null)
        {
            if (resource == Resource.enter && rm.enterSprite)
                GetComponent<Image>().sprite = rm.enterSprite;
            if (resource == Resource.space && rm.spaceSprite)
                GetComponent<Image>().sprite = rm.spaceSprite;
            if (resource == Resource.capsLock && rm.capsLockSprite)
                GetComponent<Image>().sprite = rm.capsLockSprite;
        }

        // noteSprite expects an Image on this object.
        if (resource == Resource.noteSprite && rm.noteSprite)
            GetComponent<Image>().sprite = rm.noteSprite;
    }
}
