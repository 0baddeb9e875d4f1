/*
 * Gives data access to the Hosts and Agents tables of the context taken from DbContextInstance in
 * the constructor. The create, update and delete methods each save immediately. The lookups return
 * null when no host matches. The agent queries leave out agents flagged IsDeleted. The "connected"
 * variants first load agents from the database, then filter them in memory by asking AgentsService
 * about each agent by name, waiting on each answer in turn.
 */
using Master.Data;
using Master.Models;
using Master.ViewModels;
using Microsoft.EntityFrameworkCore;

namespace Master.Services
{
    public class HostsService
    {
        private readonly RobotizationDbContextBase _db;
        private readonly AgentsService _agentsService;
        public int HostsCount { get; set; }

        public HostsService(
            DbContextInstance dbContextInstance,
            AgentsService agentsService
            )
        {
            _db = dbContextInstance.GetRobotizationDbContext();
            _agentsService = agentsService;
        }

        /// <summary>
        /// The query is not executed here. It runs when the caller enumerates it, and each host is
        /// wrapped in a HostViewModel.
        /// </summary>
        public IQueryable<HostViewModel> GetHostList()
        {
            var all = _db.Hosts.Select(host => new HostViewModel
            {
                Host = host,
            });
            return all;
        }

		internal async Task CreateHostAsync(Host host)
		{
			await _db.AddAsync(host);
			await _db.SaveChangesAsync();
		}

		internal async Task UpdateHostAsync(Host host)
		{
            _db.Update(host);
			await _db.SaveChangesAsync();
		}

		internal async Task DeleteHostAsync(Host host)
		{
			_db.Hosts.Remove(host);
			await _db.SaveChangesAsync();
		}

		public List<Host> GetHostsList()
        {
            return _db.Hosts.ToList();
        }

        public Host GetHostById(int Id)
        {
            // Returns null when no host has this Id.
            return _db.Hosts.FirstOrDefault(host => host.Id == Id);
        }

        public Host GetHostByName(string name)
        {
            return _db.Hosts.FirstOrDefault(host => host.Name == name);
        }

        public Host GetHostByKey(string key)
        {
            return _db.Hosts.FirstOrDefault(host => host.HostKey == key);
        }
        public Host GetHostsById(int id)
        {
            return _db.Hosts.FirstOrDefault(host => host.Id == id);
        }

        public async Task<List<Agent>> GetAgentsByHost(int hostId)
        {
            // agent.IsDeleted == false keeps soft-deleted agents out of the list.
            var agents = await _db.Agents.Where(agent => agent.HostId == hostId && agent.IsDeleted == false).ToListAsync();
            return agents;
        }

        public async Task<List<Agent>> GetAgentsByHost(string hostName)
        {
            // hostId is null when no host has this name, and the agent filter below is then
            // applied against that null.
            var hostId = _db.Hosts.FirstOrDefault(host => host.Name == hostName)?.Id;
            var agents = _db.Agents.Where(agent => agent.HostId == hostId && agent.IsDeleted == false).ToList();
            return agents;
        }

        public List<Agent> GetConnectedAgentsByHost(int id)
        {
            // The database filters by host and deletion flag first. AsEnumerable then switches to
            // in-memory evaluation, so IsAgentConnected runs once per remaining agent, and .Result
            // blocks until each check completes.
            var agents = _db.Agents.Where(agent => agent.IsDeleted == false && agent.HostId == id).AsEnumerable().Where(agent => _agentsService.IsAgentConnected(agent.Name).Result).ToList();
            return agents;
        }

        public List<Agent> GetConnectedAgentsByHost(string hostName)
        {
            var hostId = _db.Hosts.FirstOrDefault(host => host.Name == hostName)?.Id;
            var agents = _db.Agents.Where(agent => agent.IsDeleted == false && agent.HostId == hostId).AsEnumerable().Where(agent => _agentsService.IsAgentConnected(agent.Name).Result).ToList();
            return agents;
        }
    }
}
