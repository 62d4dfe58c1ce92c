/*
 * A displayable programming step: id 3 produces the label Step 3, alongside the step name and a
 * settable progress value.
 */
namespace Robotics.ConsumerProgramming.Models
{
    public class ProgrammingItem
    {
        public ProgrammingItem(int id, string programmingStepName)
        {
            Name = $"Step {id}";
            StepName = programmingStepName;
        }

        public string StepName { get; private set; }

        public string Name { get; private set; }
        public double Progress { get; set; }
    }
}
