/*
 * Declares one evaluation that turns a settings save cutover approval request into approval
 * evidence.
 */
using DradeRen.Core.Settings;

namespace DradeRen.Core.Settings;

public interface IRobotSettingsSaveCutoverApprovalService
{
    RobotSettingsSaveCutoverApprovalEvidence Evaluate(RobotSettingsSaveCutoverApprovalRequest request);
}
