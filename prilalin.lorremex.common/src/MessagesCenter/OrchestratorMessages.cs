/*
 * Message kinds for orchestration; Error is the single member, with value 0.
 */
namespace prilalin.lorremex.common.MessagesCenter;

public enum OrchestratorMessages
{
    Error
}
