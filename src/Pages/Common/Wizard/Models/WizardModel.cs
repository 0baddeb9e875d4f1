/*
 * Keeps the state of a multi-step wizard: an ordered list of steps, the index of the current one,
 * and the texts, URLs and flags its components render. Navigation methods check a guard, move
 * CurrentStepIndex, and then call UpdateStepStates. UpdateStepStates rewrites each step's IsActive
 * and IsCompleted from its position, so after any move those flags follow the index. Steps should
 * be added through AddStep so that each step's Index matches its list position, because the
 * completion rule and the CSS class logic compare Index against CurrentStepIndex.
 */
namespace Master.Pages.Common.Wizard.Models;

public record WizardModel
{
    #region Properties

    /// <summary>
    /// Short id taken from the first eight hex characters of a new Guid. The components join it
    /// into element ids and htmx targets, so two wizards on one page need different values.
    /// </summary>
    public string WizardId { get; set; } = Guid.NewGuid().ToString("N")[..8];

    public List<WizardStepModel> Steps { get; set; } = [];

    public int CurrentStepIndex { get; set; } = 0;

    public string NavigationUrl { get; set; } = string.Empty;
    public string FinishUrl { get; set; } = string.Empty;

    public bool ShowStepIndicator { get; set; } = true;

    public bool ShowNavigationButtons { get; set; } = true;

    public bool AllowStepNavigation { get; set; } = true;

    public string BackButtonText { get; set; } = "Back";

    public string NextButtonText { get; set; } = "Next";

    public string SkipButtonText { get; set; } = "Skip";

    public string FinishButtonText { get; set; } = "Finish";

    public string? CssClass { get; set; }

    public string? ValidationError { get; set; }

    /// <summary>
    /// Null when Steps is empty or the index is out of range, rather than throwing.
    /// </summary>
    public WizardStepModel? CurrentStep => Steps.ElementAtOrDefault(CurrentStepIndex);

    public int TotalSteps => Steps.Count;

    public bool CanGoBack => CurrentStepIndex > 0;

    /// <summary>
    /// With three steps, index 2 gives 2 &lt; 2, which is false, while IsLastStep is true. With no
    /// steps both are false and IsFirstStep is true.
    /// </summary>
    public bool CanGoNext => CurrentStepIndex < Steps.Count - 1;

    public bool IsLastStep => CurrentStepIndex == Steps.Count - 1;

    public bool IsFirstStep => CurrentStepIndex == 0;

    public bool IsCurrentStepOptional => CurrentStep?.IsOptional == true;

    #endregion Properties

    #region Methods

    public WizardModel AddStep(string title, string? description = null, bool isOptional = false, string? iconClass = null)
    {
        // Index takes the count before the add, so indices run 0, 1, 2 in insertion order.
        // Returning this allows calls to be chained.
        Steps.Add(new WizardStepModel
        {
            Index = Steps.Count,
            Title = title,
            Description = description,
            IsOptional = isOptional,
            IconClass = iconClass
        });

        UpdateStepStates();
        return this;
    }

    public bool GoToNextStep()
    {
        if (!CanGoNext)
        {
            return false;
        }
        // UpdateStepStates recomputes this flag right afterwards and also marks the step
        // completed, because its index is then below the current one.
        if (CurrentStep != null)
        { 
            CurrentStep.IsCompleted = true;
        }
        CurrentStepIndex++;
        UpdateStepStates();
        return true;
    }

    public bool GoToPreviousStep()
    {
        if (!CanGoBack)
        {
            return false;
        }
        CurrentStepIndex--;
        UpdateStepStates();
        return true;
    }

    public bool GoToStep(int stepIndex)
    {
        if (stepIndex < 0 || stepIndex >= Steps.Count)
        {
            return false;
        }

        WizardStepModel targetStep = Steps[stepIndex];

        // Check if navigation is allowed
        if (!AllowStepNavigation)
        {
            return false;
        }

        // Prevent jumping to steps that have never been completed
        if (!targetStep.IsCompleted && stepIndex > CurrentStepIndex)
        {
            return false;
        }

        CurrentStepIndex = stepIndex;
        UpdateStepStates();
        return true;
    }

    public bool SkipStep()
    {
        if (!IsCurrentStepOptional || !CanGoNext)
        {
            return false;
        }
        // The skipped step is not marked here, but the update flags it completed anyway because it
        // now lies before the current index.
        CurrentStepIndex++;
        UpdateStepStates();
        return true;
    }

    public bool Finish()
    {
        // Finish always returns true and leaves CurrentStepIndex unchanged. The last step is marked
        // completed after the update, which sets the flags from position alone.
        UpdateStepStates();
        if (CurrentStep != null)
        {
            CurrentStep.IsCompleted = true;
        }
        return true;
    }

    public void Reset()
    {
        CurrentStepIndex = 0;
        ValidationError = null;
        foreach (WizardStepModel step in Steps)
        {
            step.IsCompleted = false;
        }
        UpdateStepStates();
    }

    private void UpdateStepStates()
    {
        for (var i = 0; i < Steps.Count; i++)
        {
            Steps[i].IsActive = i == CurrentStepIndex;
            Steps[i].IsCompleted = Steps[i].Index < CurrentStepIndex;
        }
    }

    /// <summary>
    /// Builds a space-separated class list in a fixed order. For example, with navigation allowed
    /// and current index 2, step 1 yields "completed clickable" and step 2 yields "active
    /// clickable". Step 3 yields an empty string unless it is optional or disabled.
    /// </summary>
    public string GetStepIndicatorClass(WizardStepModel step)
    {
        List<string> classes = [];

        if (step.IsActive)
        {
            classes.Add("active");
        }

        if (step.IsCompleted)
        {
            classes.Add("completed");
        }

        if (!step.IsEnabled)
        {
            classes.Add("disabled");
        }

        if (step.IsOptional)
        {
            classes.Add("optional");
        }

        if (AllowStepNavigation)
        {
            if (step.IsCompleted || step.Index <= CurrentStepIndex)
            {
                classes.Add("clickable");
            }
        }
        return string.Join(" ", classes);
    }

    #endregion Methods
}
