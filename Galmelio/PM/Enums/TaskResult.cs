/*
 * Defines three integer-backed task enums, each numbered from 1, so the default value zero matches
 * no named member.
 */
#nullable enable

using System;

namespace Galmelio.PM.Enums;

public enum TaskType
{
    Todo = 1,
    WorkflowTask = 2,
    Group = 3,
    Normal = 4,
    UnPlanned = 5,
    Recurring = 6
}

/// <summary>
/// Enum TaskStatus
/// </summary>
public enum TaskStatus
{
    Draft = 1,
    Approval,
    Active,
    Inprogress,
    Testing,
    Closed,
    Reopened,
    Onhold,
    Aborted,
    Completed,
    DivFixed,
    Published
}

/// <summary>
/// Enum TaskResult
/// </summary>
public enum TaskResult
{
    Accept = 1,
    Reject,
    Completed,
    /// <summary>
    /// The explicit 4 equals the implicit next value, since Accept is 1, Reject is 2 and Completed
    /// is 3.
    /// </summary>
    Hold = 4
}
