using System.Linq;

namespace Master.Pages.Common.Wizard.Models;

/// <summary>
/// Wizard state that is mutable and changed in place by the navigation methods. Completion and
/// active flags on each step are recomputed from CurrentStepIndex after every change.
/// </summary>
public record WizardModel
{
    public string WizardId { get; set; }
    
    /// <summary>Lista de pasos del wizard</summary>
    public List<WizardStepModel> Steps { get; set; }

    /// <summary>Índice del paso actual (0-based)</summary>
    public int CurrentStepIndex { get; set; }

    /// <summary>URL para navegación entre pasos</summary>
    public string NavigationUrl { get; set; }

    /// <summary>URL para finalizar el wizard</summary>
    public string FinishUrl { get; set; }

    /// <summary>Mostrar indicador de pasos</summary>
    public bool ShowStepIndicator { get; set; }

    /// <summary>Mostrar botones de navegación</summary>
    public bool ShowNavigationButtons { get; set; }

    /// <summary>Permitir navegación directa a pasos (clicking en indicadores)</summary>
    public bool AllowStepNavigation { get; set; }

    /// <summary>Texto del botón Anterior</summary>
    public string BackButtonText { get; set; }

    /// <summary>Texto del botón Siguiente</summary>
    public string NextButtonText { get; set; }

    /// <summary>Texto del botón Skip/Saltar</summary>
    public string SkipButtonText { get; set; }

    /// <summary>Texto del botón Finalizar</summary>
    public string FinishButtonText { get; set; }

    /// <summary>Clase CSS adicional para el componente raíz</summary>
    public string CssClass { get; set; }

    /// <summary>Error de validación del paso actual</summary>
    public string ValidationError { get; set; }

    /// <summary>Constructor por defecto</summary>
    public WizardModel()
    {
        // Only the first 8 hex characters of a GUID are kept. They form the element ids "wizard-",
        // "wizard-navigation-" and "wizard-indicator-", so two wizards on one page need distinct
        // ids.
        WizardId = Guid.NewGuid().ToString("N").Substring(0, 8);
        Steps = [];
        NavigationUrl = string.Empty;
        FinishUrl = string.Empty;
        ShowStepIndicator = true;
        ShowNavigationButtons = true;
        AllowStepNavigation = true;
        BackButtonText = "Back";
        NextButtonText = "Next";
        SkipButtonText = "Skip";
        FinishButtonText = "Finish";
    }

    /// <summary>Obtiene el paso actual</summary>
    public WizardStepModel? CurrentStep => Steps.ElementAtOrDefault(CurrentStepIndex);

    /// <summary>Obtiene el total de pasos</summary>
    public int TotalSteps => Steps.Count;

    /// <summary>Indica si se puede ir hacia atrás</summary>
    public bool CanGoBack => CurrentStepIndex > 0;

    /// <summary>Indica si se puede ir hacia adelante</summary>
    public bool CanGoNext => CurrentStepIndex < (Steps.Count - 1);

    /// <summary>Indica si es el último paso</summary>
    public bool IsLastStep => CurrentStepIndex == (Steps.Count - 1);

    /// <summary>Indica si es el primer paso</summary>
    public bool IsFirstStep => CurrentStepIndex == 0;

    /// <summary>Indica si el paso actual es opcional</summary>
    public bool IsCurrentStepOptional => CurrentStep?.IsOptional ?? false;

    /// <summary>Agrega un paso al wizard</summary>
    public WizardModel AddStep(string title, string? description = null, bool isOptional = false, string? iconClass = null)
    {
        // Index is taken from the current count, so steps must only be appended through AddStep
        // for Index to match list position.
        Steps.Add(new WizardStepModel
                      {
                          Index = Steps.Count,
                          Title = title,
                          Description = description,
                          IsOptional = isOptional,
                          IconClass = iconClass
                      });

        // Recomputed here so the new step's flags agree with CurrentStepIndex immediately.
        UpdateStepStates();
        return this;
    }

    /// <summary>Navega al siguiente paso</summary>
    public bool GoToNextStep()
    {
        // Returns false without changing state on the last step or with no steps.
        if (!CanGoNext)
        {
            return false;
        }

        // Marcar paso actual como completado
        if (CurrentStep != null)
        {
            CurrentStep.IsCompleted = true;
        }

        // The update afterwards marks every step below the new index as completed.
        CurrentStepIndex++;
        UpdateStepStates();

        return true;
    }

    /// <summary>Navega al paso anterior</summary>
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

    /// <summary>Navega a un paso específico</summary>
    public bool GoToStep(int stepIndex)
    {
        // Out-of-range indices, including negatives, are rejected before any indexing.
        if ((stepIndex < 0) || (stepIndex >= Steps.Count))
        {
            return false;
        }

        var targetStep = Steps[stepIndex];

        // Verificar si se puede navegar al paso
        if (!AllowStepNavigation)
        {
            return false;
        }

        // Si es un paso hacia atrás, siempre permitido
        // Si es un paso hacia adelante, solo si el paso destino está completado
        if (!targetStep.IsCompleted && (stepIndex > CurrentStepIndex))
        {
            return false;
        }

        CurrentStepIndex = stepIndex;
        UpdateStepStates();

        return true;
    }

    /// <summary>Salta el paso actual (solo si es opcional)</summary>
    public bool SkipStep()
    {
        // Skipping advances without the completion mark that GoToNextStep sets explicitly. The
        // update still marks the skipped step completed, because its index is below the new
        // current index.
        if (!IsCurrentStepOptional || !CanGoNext)
        {
            return false;
        }

        CurrentStepIndex++;
        UpdateStepStates();

        return true;
    }

    /// <summary>Finaliza el wizard</summary>
    public bool Finish()
    {
        // The update sets the flags from position alone, so the last step is marked after it.
        UpdateStepStates();

        if (CurrentStep != null)
        {
            CurrentStep.IsCompleted = true;
        }

        return true;
    }

    /// <summary>Reinicia el wizard</summary>
    public void Reset()
    {
        // ValidationError is cleared along with position and completion, so a stale message does
        // not survive a restart.
        CurrentStepIndex = 0;
        ValidationError = null;

        foreach (var step in Steps)
        {
            step.IsCompleted = false;
        }

        UpdateStepStates();
    }

    /// <summary>
    /// Completion is derived purely from position: a step is completed exactly when its index is
    /// below CurrentStepIndex. Any IsCompleted set before this call is overwritten. For example,
    /// with current 2 of 4 steps, steps 0 and 1 are completed, 2 is active, and 3 is neither.
    /// </summary>
    private void UpdateStepStates()
    {
        for (var i = 0; i < Steps.Count; i++)
        {
            Steps[i].IsActive = (i == CurrentStepIndex);
            Steps[i].IsCompleted = Steps[i].Index < CurrentStepIndex;
        }
    }

    /// <summary>Obtiene la clase CSS para un paso del indicador</summary>
    public string GetStepIndicatorClass(WizardStepModel step)
    {
        var classes = new List<string>();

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

        // A step is clickable when it is completed or at or before the current index. This mirrors
        // the isClickable test in WizardStepIndicator.
        if (AllowStepNavigation)
        {
            if (step.IsCompleted || (step.Index <= CurrentStepIndex))
            {
                classes.Add("clickable");
            }
        }

        return string.Join(" ", classes);
    }
}

public class WizardStepModel
{
    /// <summary>Identificador único del paso</summary>
    public string Id { get; set; } = Guid.NewGuid().ToString();

    /// <summary>Título del paso</summary>
    public string Title { get; set; } = string.Empty;

    /// <summary>Descripción del paso (opcional)</summary>
    public string? Description { get; set; }

    /// <summary>Índice del paso (0-based)</summary>
    public int Index { get; set; }

    /// <summary>Indica si el paso es opcional</summary>
    public bool IsOptional { get; set; }

    /// <summary>Indica si el paso está habilitado para navegación</summary>
    public bool IsEnabled { get; set; } = true;

    /// <summary>Indica si el paso está completado</summary>
    public bool IsCompleted { get; set; }

    /// <summary>Indica si el paso está activo</summary>
    public bool IsActive { get; set; }

    /// <summary>Icono o ícono para el indicador de paso</summary>
    public string? IconClass { get; set; }
}

/// <summary>
/// Bound from the hx-vals JSON plus the included form fields. TargetStepIndex is null unless the
/// action is GoToStep.
/// </summary>
public class WizardNavigationRequest
{
    /// <summary>Identificador del wizard</summary>
    public string WizardId { get; set; } = string.Empty;

    /// <summary>Índice del paso actual (para validación)</summary>
    public int CurrentStepIndex { get; set; }

    /// <summary>Índice del paso objetivo (para GoToStep)</summary>
    public int? TargetStepIndex { get; set; }

    /// <summary>Acción de navegación</summary>
    public WizardNavigationAction Action { get; set; }
}
