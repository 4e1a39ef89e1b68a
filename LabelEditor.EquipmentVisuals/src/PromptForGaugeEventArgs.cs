using System.Windows;
using PrintEngine.UDF;

namespace LabelEditor.EquipmentVisuals
{
    /// <summary>
    /// Raised by a new circle gauge so that the application asks the user for its settings.
    /// </summary>
    public class PromptForCircleGaugeEventArgs : RoutedEventArgs
    {
        public PromptForCircleGaugeEventArgs(RoutedEvent routedEvent, EntityBase labelEntity) : base(routedEvent)
        {
            LabelEntity = labelEntity;
        }

        public EntityBase LabelEntity { get; private set; }

        /// <summary>Set by a handler to reject the new gauge.</summary>
        public bool CancelCreation { get; set; }
    }

    /// <summary>
    /// Raised by a new magnehelic gauge so that the application asks the user for its settings.
    /// </summary>
    public class PromptForMagnehelicGaugeEventArgs : RoutedEventArgs
    {
        public PromptForMagnehelicGaugeEventArgs(RoutedEvent routedEvent, EntityBase labelEntity) : base(routedEvent)
        {
            LabelEntity = labelEntity;
        }

        public EntityBase LabelEntity { get; private set; }

        /// <summary>Set by a handler to reject the new gauge.</summary>
        public bool CancelCreation { get; set; }
    }
}
