/*
 * Runs the on-foot control panel. LinkTo points the joysticks and buttons at the linked person's
 * GameObject, or at null when nothing is linked. SetInteraction lays out a floating panel of
 * buttons and an optional slider for the item the person can interact with. UpdateUI swaps the
 * jump button for a parachute button while the person falls fast enough away from any proxy
 * collider, and the current item's id and distance are exposed for reading.
 */
using UnityEngine;

public class ModulePersonUI : ModuleGameUI
{
    [Space(8)]
    public AxFloatingJoystick MoveJoystick;
    public AxFloatingJoystick RotateJoystick;
    public UIButtonMessage JumpButton;
    public UIButtonMessage ParachuteButton;

    public float InteractBackMinSize = 125f;
    public float InteractBackBorder = 14f;
    public float InteractSpacing = 10f;
    [Space(5)]
    public Transform InteractBack;
    public UILabel InteractTitle;
    public ButtonGeneric[] InteractButtons;
    public UISlider InteractSlider;
    public UILabel InteractSliderLabel;
    public GameObject InteractLines;

    PersonPhysics person;
    PersonUserInput userInput;

    /// <summary>
    /// Both are -1 while no interaction panel is shown.
    /// </summary>
    public int CrtInteractItemUniqueId { get; private set; }
    public float CrtInteractItemDist { get; private set; }

    public override void OneTimeInit(PanelGame gamePanel)
    {
        base.OneTimeInit(gamePanel);
    }

    /// <summary>
    /// go is still null here, so this first loop always deactivates the containers before
    /// the branches below set them.
    /// </summary>
    public override void LinkTo(MonoBehaviour mechanism, bool missionOver = false)
    {
        GameObject go = null;

        person = (mechanism != null) ? mechanism as PersonPhysics : null;

        // Clears any interaction panel left from the previously linked person.
        SetInteraction(null, -1f);

        foreach(GameObject gob in UIContainers)
            gob.SetActive(go != null);

        if (person != null)
        {
            SetCurrentUIMechanism(PanelGame.UIMechanism.PersonControl);

            go = person.gameObject;

            foreach(GameObject gob in UIContainers)
                gob.SetActive(true);

            userInput = person.GetComponent<PersonUserInput>();
            userInput.LinkAuxCommandToButton("Jump", JumpButton.gameObject, "OnClick");
        }
        else
        {
            foreach(GameObject gob in UIContainers)
                gob.SetActive(false);

            userInput = null;
        }

        // Only touch controls route move-joystick events to the person; without touch the
        // press-position sprites of both joysticks are hidden.
        if (Useful.UseTouchControls)
            MoveJoystick.eventReceiver = go;
        else
        {
            MoveJoystick.spritePressPos.gameObject.SetActive(false);
            RotateJoystick.spritePressPos.gameObject.SetActive(false);
        }

        // go is null when no person is linked, so these targets then receive nothing.
        RotateJoystick.eventReceiver = go;

        JumpButton.target = go;
        ParachuteButton.target = go;

        // Every link starts with jump shown and parachute hidden.
        EnableDisableParachuteMode(false);
    }

    public void SetInteraction(PersonInteraction interaction, float sliderVal, params string[] labelsAndFunctions)
    {
        // labelsAndFunctions holds label-then-function pairs; when sliderVal is non-negative the
        // last pair belongs to the slider, so one fewer button is made. The button count must not
        // exceed InteractButtons.Length.
        if (interaction != null)
        {
            CrtInteractItemUniqueId = interaction.SelectedItemUniqueId;
            CrtInteractItemDist = interaction.DistSelectedItem;

            // The interaction's button list is rebuilt from the shared InteractButtons each call,
            // and the shared slider and lines are handed to it below.
            interaction.Buttons.Clear();
            GameObject owner = interaction.gameObject;

            float lateralPos = InteractSpacing;

            // All buttons are spaced by the first button's width.
            float widthBttn = InteractButtons[0].BttnSize.x;

            // buttons
            int numButtons = labelsAndFunctions.Length / 2;
            // E.g. six strings with sliderVal 0.5 give three pairs: two buttons and the slider.
            int numButtonUsed = numButtons - (sliderVal >= 0f ? 1 : 0);

            int bttnCount = 0;
            for (; bttnCount < numButtonUsed; ++bttnCount)
            {
                int iButt2 = bttnCount * 2;
                ButtonGeneric bt = InteractButtons[bttnCount];

                interaction.Buttons.Add(bt);
                bt.SetInteraction(owner, labelsAndFunctions[iButt2+1], labelsAndFunctions[iButt2]);

                // Buttons are centred left to right; spacing 10 and width 100 put the first at 60
                // and the second at 170, leaving lateralPos at 230.
                Useful.ChangeTransformLocalPos(bt.transform, Useful.ElemName.X, lateralPos + widthBttn * 0.5f);

                lateralPos += InteractSpacing + widthBttn;
            }

            // remaining buttons
            for (; bttnCount < InteractButtons.Length; ++bttnCount)
            {
                ButtonGeneric bt = InteractButtons[bttnCount];

                bt.SetInteraction(null, string.Empty, string.Empty); // not used
            }

            // slider
            if (sliderVal > -0.01f)
            {
                // The slider's label and function are the last two strings.
                numButtons = labelsAndFunctions.Length;

                interaction.Slider = InteractSlider;

                InteractSlider.eventReceiver = null; // to mute the callback while changing the value
                InteractSlider.gameObject.SetActive(true);
                InteractSlider.enabled = true;
                InteractSlider.sliderValue = sliderVal;
                InteractSlider.eventReceiver = owner;
                InteractSlider.functionName = labelsAndFunctions[numButtons - 1];
                InteractSliderLabel.text = labelsAndFunctions[numButtons - 2];

                // The slider sits one spacing past the last button, then lateralPos moves past its
                // full width plus two spacings.
                lateralPos += InteractSpacing;

                Useful.ChangeTransformLocalPos(InteractSlider.transform, Useful.ElemName.X, lateralPos);

                lateralPos += InteractSlider.fullSize.x + InteractSpacing * 2f;
            }
            else
            {
                InteractSlider.eventReceiver = null;
                InteractSlider.gameObject.SetActive(false);

                // if no slider, might need to reposition a single button
                if (numButtonUsed == 1)
                {
                    // A lone button with no slider is centred in a panel of the minimum width.
                    lateralPos = InteractBackMinSize;
                    Useful.ChangeTransformLocalPos(InteractButtons[0].transform, Useful.ElemName.X, lateralPos * 0.5f);
                }
            }

            // title
            InteractBack.gameObject.SetActive(true);
            // The background spans the laid-out width plus the border, and the title is centred
            // over the laid-out width.
            Useful.ChangeTransformLocalScale(InteractBack.transform, Useful.ElemName.X, lateralPos + InteractBackBorder);

            InteractTitle.gameObject.SetActive(true);
            InteractTitle.text = interaction.SelectedItemTitle;
            Useful.ChangeTransformLocalPos(InteractTitle.transform, Useful.ElemName.X, lateralPos * 0.5f);

            // lines
            interaction.Lines = InteractLines;
            InteractLines.SetActive(true);
        }
        else
        {
            CrtInteractItemUniqueId = -1;
            CrtInteractItemDist = -1f;

            InteractBack.gameObject.SetActive(false);
            InteractTitle.gameObject.SetActive(false);

            foreach(ButtonGeneric bt in InteractButtons)
                bt.SetInteraction(null, string.Empty, string.Empty);

            InteractSlider.eventReceiver = null;
            InteractSlider.gameObject.SetActive(false);

            InteractLines.SetActive(false);
        }
    }

    public override void UpdateUI()
    {
        if (person == null) return;

        // jump into parachute, if it's falling and not on vehicle
        if (!userInput.InParachuteMode)
        {
            // The parachute button replaces jump when the person is off any proxy collider and
            // falling at least the deploy speed; e.g. a vertical velocity of -12 against a minimum
            // of 10 qualifies.
            EnableDisableParachuteMode(!person.IsOnProxyCollider && (-person.Velocity.y >= userInput.Parachute.MinFallSpeedForDeploy));
        }
        else
        {
            // Once in parachute mode, the parachute button stays hidden.
            ParachuteButton.gameObject.SetActive(false);
        }
    }
    
    void EnableDisableParachuteMode(bool parachute)
    {
        JumpButton.gameObject.SetActive(!parachute);
        ParachuteButton.gameObject.SetActive(parachute);
    }
}
