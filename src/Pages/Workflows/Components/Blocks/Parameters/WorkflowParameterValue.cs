using System.ComponentModel.DataAnnotations;
using Master.Store.WorkflowCanvasUseCase.Models.ParameterDefinitions;
using Microsoft.AspNetCore.Components;
using Microsoft.VisualBasic.CompilerServices;

namespace Master.Pages.Workflows.Components.Blocks.Parameters;

/// <summary>
///     This class represents a value of a parameter which is a part of an Activity block. It is the class that actually
///     stores the user input for parameters in the block. Being the user input it corresponds to the displayed input control
///     on the UI.
///     Extending this class allows for further fine tuning of the input control beyond the simple types.
///     As this class is supposed to be used as a model in the UI, inheriting classes may add properties and annotate them
///     as long as the annotations are supported by the Blazor form (same namespace as the DataAnnotations class)
/// </summary>
public abstract record WorkflowParameterValue(WorkflowParameterTypes ParameterType)
{
	/// <summary>
	/// The positional parameter is copied into a settable property so the Blazor form can bind it.
	/// Each nested record fixes the type through its base constructor, so a fresh instance always
	/// matches its own kind. CreateEmpty throws ArgumentOutOfRangeException for any enum value it
	/// has no case for, so a new WorkflowParameterTypes member needs a case there. Empty means a
	/// null UserInput for Number, Text and DateTime, and false for Boolean.
	/// </summary>
	[SupplyParameterFromForm]
	public WorkflowParameterTypes ParameterType { get; set; } = ParameterType;

	/// <summary>
	///     Creates a parameter value of the given type with an "empty" user input.
	/// </summary>
	/// <param name="parameterType">Static parameter type identifier.</param>
	/// <returns>A workflow parameter value with the given type, but an "empty" user input.</returns>
	public static WorkflowParameterValue CreateEmpty(WorkflowParameterTypes parameterType) =>
		parameterType switch
		{
			WorkflowParameterTypes.Number   => new Number(),
			WorkflowParameterTypes.Text     => new Text(),
			WorkflowParameterTypes.Boolean  => new Boolean(),
			WorkflowParameterTypes.DateTime => new DateTime(),
			_                               => throw new ArgumentOutOfRangeException(nameof(parameterType), parameterType, null)
		};

	/// <summary>
	///     Record implementation of Number.
	/// </summary>
	/// <param name="UserInput">Represents user input</param>
	public record Number(int? UserInput = null) : WorkflowParameterValue(WorkflowParameterTypes.Number);

	/// <summary>
	///     Record implementation of Text.
	/// </summary>
	/// <param name="UserInput">Represents user input</param>
	public record Text(string? UserInput = null) : WorkflowParameterValue(WorkflowParameterTypes.Text);

	/// <summary>
	///     Record implementation of Boolean.
	/// </summary>
	/// <param name="UserInput">Represents user input</param>
	public record Boolean(bool UserInput = false) : WorkflowParameterValue(WorkflowParameterTypes.Boolean);

	/// <summary>
	///     Record implementation of DateTime.
	/// </summary>
	/// <param name="UserInput">Represents user input</param>
	public record DateTime(string? UserInput = null) : WorkflowParameterValue(WorkflowParameterTypes.DateTime);
}
