namespace TORVOVO.Shell.Licensing
{
    /// <summary>Where the activation wizard stands.</summary>
    public enum ActivationWizardState
    {
        NotActivated,
        Activated,
        Failed
    }
}
