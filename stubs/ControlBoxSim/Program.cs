// Stand-in: the simulated control box program. It keeps one register store and serves it over
// each wire protocol that the project's links speak, each front-end on its own serial device.
namespace ControlBoxSim
{
    public static class Program
    {
        /// <summary>
        /// ControlBoxSim --map &lt;register map xml&gt; [--values &lt;file&gt;] [--lci &lt;serial device&gt;] [--ib &lt;serial device&gt;]
        /// Runs until its standard input closes or it is killed. Standard input takes "hold &lt;register name&gt;" and
        /// "release" (LciFrontEnd.Control).
        /// </summary>
        public static int Main(string[] args)
        {
            var store = new RegisterStore();
            string map = null, values = null, lci = null, ib = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--map": map = args[i + 1]; break;
                    case "--values": values = args[i + 1]; break;
                    case "--lci": lci = args[i + 1]; break;
                    case "--ib": ib = args[i + 1]; break;
                }
            }
            if (map == null)
            {
                Console.Error.WriteLine("usage: ControlBoxSim --map <xml> [--values <file>] [--lci <dev>] [--ib <dev>]");
                return 2;
            }
            store.Load(map, values);
            ScaleSimulation.Start(store, map, values);
            var simulation = new Simulation(store);
            if (lci != null) new LciFrontEnd(store, simulation, lci).Start();
            if (ib != null) new IbFrontEnd(store, simulation, ib).Start();
            BleFrontEnd.Start(args, store, simulation);
            simulation.Start();
            Console.WriteLine("ControlBoxSim running");
            string command;
            while ((command = Console.In.ReadLine()) != null) LciFrontEnd.Control(command);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
