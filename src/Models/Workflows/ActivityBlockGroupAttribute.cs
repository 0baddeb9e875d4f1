/*
 * Attribute, allowed only on classes, that tags a class with an ActivityUiGroup held in a public
 * readonly field.
 */
using System;
using EVVIVIO.Master.Workflows.Contracts.Models;

namespace Master.Models.Workflows
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityBlockGroupAttribute(ActivityUiGroup uiGroup) : Attribute
    {
        public readonly ActivityUiGroup uiGroup = uiGroup;
    }
}
