// Stand-in: the IB interface box front-end of the simulated box (IB line protocol, see README).
namespace ControlBoxSim
{
    public class IbFrontEnd
    {
        public IbFrontEnd(RegisterStore store, Simulation simulation, string device) { }
        public void Start() { }
    }
}
