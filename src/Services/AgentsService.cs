/*
 * Manages automation agents. It reads and changes Agent rows and tracks live connections through
 * ConnectedAgents rows matched by agent name. It also issues JWTs for agents joining the hub and
 * relays status and screenshot messages through two SignalR hubs. A connection counts as live
 * based on the row's client version and the age of its LastPing, and lookups reload that row so
 * values cached by the context are not returned. Token issue takes two steps: GetIdentityAsync
 * turns an agent key into claims, then BuildTokenByClaims signs them. Busy state lives in
 * ConnectedAgent.IsBusy, which GetFreeAgent reads and ConnectedAgentTrySetBusy flips.
 */
using Master.Data;
using Master.Extensions;
using Master.Hubs;
using Master.Models;
using Master.ViewModels;
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Security.Claims;
using System.Text;
using System.Threading.Tasks;

namespace Master.Services
{
    public class AgentsService
    {
        private readonly RobotizationDbContextBase _db;
        private readonly IHubContext<DataEventHub> _databaseHubContext;
        private readonly IHubContext<AgentHub> _agentHubContext;
        public int AgentsCount { get; set; }
        /// <summary>
        /// Default credentials use the shared Startup.SecurityKey; in cluster mode the constructor
        /// replaces them with an HMAC-SHA256 key built from the UTF-8 bytes of the TokenKey
        /// setting.
        /// </summary>
        private readonly SigningCredentials SigningCreds = new SigningCredentials(Startup.SecurityKey, SecurityAlgorithms.HmacSha256);
        public AgentsService(DbContextInstance dbContextInstance, IHubContext<DataEventHub> databaseHubContext, IHubContext<AgentHub> agentHubContext, Microsoft.Extensions.Configuration.IConfiguration configuration)
		{
            _db = dbContextInstance.GetRobotizationDbContext();
			_databaseHubContext = databaseHubContext;
			_agentHubContext = agentHubContext;
            //если указан конфиг, используем ключ из него
            if (configuration != null && configuration.IsCluster())
			{
                // A missing TokenKey gives null here, and Encoding.GetBytes then throws
                // ArgumentNullException, so construction fails.
                string key = configuration["TokenKey"];
                var symmetricKey = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(key));
				SigningCreds = new SigningCredentials(symmetricKey, SecurityAlgorithms.HmacSha256);
			}
		}
        /// <summary>
        /// Получить список агентов
        /// </summary>
        /// <returns></returns>
        public async Task<IQueryable<AgentViewModel>> GetActualAgentList()
		{
            List<AgentViewModel> result = new ();
			// Group names are loaded once into an id-to-name map, so GetGroupNames resolves each
			// agent's groups without a query per agent.
			var groupsDictionary = await _db.Groups.ToDictionaryAsync(k => k.Id, v => v.Name);
			var agents = await GetAvailableAgents();

            foreach (var agent in agents)
			{
				AgentViewModel agentVM = new() { Agent = agent, Description = agent.Description ?? string.Empty };
				// Each agent costs two ConnectedAgent lookups, one here and one inside
				// IsAgentConnected, and each lookup is followed by a reload.
				var agentUser = await GetConnectedAgentByName(agent.Name);
                agentVM.IsConnect = await IsAgentConnected(agent.Name);
                // Info and version are copied only when the connection row has AgentInfo;
                // otherwise they keep their defaults.
                if (agentUser != null && agentUser.AgentInfo != null)
				{
					agentVM.AgentInformation = agentUser.AgentInfo;
					agentVM.AgentVersion = agentUser.ClientVersion;
				}
				agentVM.GroupNames = agentVM.Agent.GetGroupNames(groupsDictionary);
                result.Add(agentVM);
			}
			// The list is already in memory, so further LINQ on the returned IQueryable runs in
			// memory rather than against the database.
			return result.AsQueryable();
		}
        /// <summary>
        /// Получить всех доступных агентов
        /// </summary>
        /// <returns></returns>
        public async Task<Agent[]> GetAvailableAgents()
        {
            // Soft-deleted agents, those with IsDeleted set, are excluded.
            return await _db.Agents.Where(w => !w.IsDeleted).ToArrayAsync();
        }
        /// <summary>
        /// Get agent.
        /// </summary>
        internal async Task<ClaimsIdentity> GetIdentityAsync(string agentKey)
        {
            // The key lookup does not filter deleted agents, so the IsDeleted check below is what
            // rejects them.
            var agent = await GetAgentByAgentKeyAsync(agentKey);
            if (agent == null) return null;
            if (agent.IsDeleted) return null;
            var claims = new List<Claim>
            {
                new Claim(ClaimsIdentity.DefaultNameClaimType, agent.Name),
                new Claim("target", "hub")
            };
            // Using the default name claim type makes Identity.Name return the agent name.
            ClaimsIdentity claimsIdentity =
                new ClaimsIdentity(claims, "Token", ClaimsIdentity.DefaultNameClaimType, ClaimsIdentity.DefaultRoleClaimType);
            return claimsIdentity;
        }
        /// <summary>
        /// Build new security token.
        /// </summary>
        internal string BuildTokenByClaims(ClaimsIdentity identity)
        {
            var now = DateTime.UtcNow;

            // No issuer or audience is set. A token issued at 10:00 UTC is valid until 10:00 UTC
            // the following day.
            var jwt = new JwtSecurityToken(
                notBefore: now,
                claims: identity.Claims,
                expires: now.AddHours(24),
                signingCredentials: SigningCreds);

            return new JwtSecurityTokenHandler().WriteToken(jwt);
        }
		internal async Task<Agent> GetAgentByAgentKeyAsync(string agentKey)
		{
            return await _db.Agents.FirstOrDefaultAsync(x => x.AgentKey == agentKey);
		}
		internal async Task<Agent> GetAgentByIDAsync(int id)
		{
			return await _db.Agents.FirstOrDefaultAsync(m => m.Id == id);
		}
		internal async Task<Agent> GetAgentByNameAsync(string name)
		{
			return await _db.Agents.FirstOrDefaultAsync(m => m.Name == name);
		}
		internal async Task CreateAgentAsync(Agent agent)
        {
            await _db.AddAsync(agent);
            await _db.SaveChangesAsync();
        }
        internal async Task UpdateAgentAsync(Agent agent)
        {
            _db.Update(agent);
            await _db.SaveChangesAsync();
        }
        internal async Task UpdateConnectedAgentAsync(ConnectedAgent agent)
        {
            _db.Update(agent);
            await _db.SaveChangesAsync();
        }
        internal async Task DeleteAgentAsync(Agent agent)
        {
            // This removes the row outright, unlike the IsDeleted flag that GetAvailableAgents and
            // GetDependentTasks filter on.
            _db.Agents.Remove(agent);
            await _db.SaveChangesAsync();
        }
        internal async Task NotifyAgentsStatusChangedAsync(Agent agent)
		{

            // The third argument only reports whether a ConnectedAgents row with this name exists;
            // it does not apply the ping timeout used by IsAgentConnected.
            await _databaseHubContext.Clients.Group(DataEventHub.Group_AgentStatusObservers)
                .SendAsync("AgentStatusUpdate", agent.Id, agent.Name, await _db.ConnectedAgents.AnyAsync(a => a.Name == agent.Name));
		}
        /// <summary>
        /// Возвращает задачи, зависимые от агента
        /// </summary>
        /// <param name="agentId"></param>
        public async Task<Models.Task[]> GetDependentTasks(int agentId)
        {
            // Include loads TaskAgents with each task; a task matches when any of its links points
            // at agentId and the task is not soft-deleted.
            return await _db.Tasks.Include(i => i.TaskAgents).Where(x => x.TaskAgents.Any(a => a.AgentID == agentId) && !x.IsDeleted).ToArrayAsync();
        }
        /// <summary>
        /// Возвращает активного агента
        /// </summary>
        /// <param name="agentName"></param>
        /// <returns></returns>
		internal async Task<ConnectedAgent> GetConnectedAgentByName(string agentName)
		{
			ConnectedAgent getAgent = await _db.ConnectedAgents
               .FirstOrDefaultAsync(f => f.Name == agentName);
			// If the context already tracks this row, the query returns the tracked instance
			// without refreshing it, so the reload is what brings in current LastPing, IsBusy and
			// version values.
			if(getAgent != null)
				await _db.Entry(getAgent).ReloadAsync();
			return getAgent;
		}
        /// <summary>
        /// Проверка на полключение агента
        /// </summary>
        /// <param name="agentName"></param>
        /// <returns></returns>
        public async Task<bool> IsAgentConnected(string agentName)
        {
            var connectedAgent = await GetConnectedAgentByName(agentName);
            
			if (connectedAgent == null)
			{
                return false;
			}
            //Для совместимости с версией 1.13
            if (connectedAgent.ClientVersion != null && Version.Parse(connectedAgent.ClientVersion) < Version.Parse("1.0.1"))
            {
                return true;
            }
            var maxDelay = 30;
            // LastPing holds ticks, and a null ping falls back to zero ticks, so the gap becomes
            // huge and the agent counts as disconnected. For example, a ping 45 s ago gives 45 >
            // 30 and returns false, while 20 s ago returns true. The current time comes from
            // DateTimeOffset.Now, the local clock.
            var ticks = connectedAgent.LastPing ?? new TimeSpan().Ticks;
            var dts = new TimeSpan(DateTimeOffset.Now.Ticks) - new TimeSpan(ticks);
            if (dts.TotalSeconds > maxDelay)
				return false;
			return true;
		}
		internal async Task NotifyAgentScreenshotReceived(string agentName, byte[] imageData)
		{
			await _databaseHubContext.Clients.Group(DataEventHub.Group_AgentStatusObservers).SendAsync("ScreenshotReceived", agentName, imageData);           
        }

		internal async Task RequestAgentScreenshot(string agentName)
        {
            // SignalR delivers this to the connections whose user identifier equals the agent
            // name.
            await _agentHubContext.Clients.User(agentName).SendAsync("RequestScreenshot");
        }

        internal async Task ProcessReceivedImage(string agentName, byte[] imageData)
		{
            // The received bytes are forwarded unchanged to the status observer group.
            await NotifyAgentScreenshotReceived(agentName, imageData);
        }
        /// <summary>
        /// Сбрасывает подключение выбранного агента
        /// </summary>
        /// <param name="agent">агент</param>
        /// <returns></returns>
		internal async Task DisconnectAgent(Agent agent)
		{
            // тут выполняем с последующим logout сбрасывать соединения нельзя
            try
            {
                // A synchronous query, unlike the async lookups elsewhere in this class.
                var connectedAgent = _db.ConnectedAgents.FirstOrDefault(connectedAgents => connectedAgents.Name == agent.Name);
                if (connectedAgent != null)
                {
                    _db.ConnectedAgents.Remove(connectedAgent);
                    await _db.SaveChangesAsync();
                }
            }
            catch { }
            // Sent even when removing the row failed, because the catch above swallows every
            // error.
            await _agentHubContext.Clients.User(agent.Name).SendAsync("Disconnect");
         
		}
        /// <summary>
        /// Получает версию5 выбранного агента
        /// </summary>
        /// <param name="agent">агент</param>
        /// <returns></returns>
		public Version GetAgentVersion(Agent agent)
        {
            Version result = null;
            var connectedAgent = _db.ConnectedAgents.FirstOrDefault(connectedAgents => connectedAgents.Name == agent.Name);
            if (connectedAgent != null)
            {
                // TryParse leaves result null when ClientVersion is null or unparseable; a missing
                // connection row also gives null.
                Version.TryParse(connectedAgent.ClientVersion, out result);
            }
            return result;
        }

        public async Task<bool> ConnectedAgentTrySetBusy(Agent agent, bool state)
        {
            ConnectedAgent connectedAgent = await GetConnectedAgentByName(agent.Name);
            if (connectedAgent == null) return false;

            try
            {
                // A second reload, after the one in GetConnectedAgentByName, taken right before
                // IsBusy is compared.
                _db.Entry(connectedAgent).Reload();

                // Returns false when the flag already equals the requested state, so true means
                // this call changed it. For example, with IsBusy false and state true, the flag is
                // set, saved and true returned; repeating the call returns false.
                if (state == connectedAgent.IsBusy)
                {
                    return false;
                }
                else
                {
                    connectedAgent.IsBusy = state;
                    _db.SaveChanges();
                }

            }
            catch (Exception)
            {
                // A failed reload or save also yields false, the same result as "already in that
                // state".
                return false;
            }


            return true;
        }

        /// <summary>
        /// Получить свободного агента
        /// </summary>
        /// <param name="task">задача</param>
        /// <returns></returns>
        public Agent GetFreeAgent(Models.Task task)
        {
            try
            {
                //обновляем наборы займанностей
                List<ConnectedAgent> connectedAgents = _db.ConnectedAgents.ToList();
                foreach (var item in connectedAgents)
                {
                    // Each row is reloaded so that IsBusy reflects the database rather than values
                    // cached by the context.
                    _db.Entry(item).Reload();
                }

                //отбираем активных агетов, задействованных в задаче
                List<Agent> activeAgents = task.TaskAgents.Select(s=>s.Agent).ToList();

                //находим первого свободного активного агента задачи, имя которого совпадает с нынешним
                var result = activeAgents.FirstOrDefault(f => connectedAgents.Any(a => a.Name == f.Name && !a.IsBusy));

                //если не был найдет активный агент, то возвращаем null
                if (result == null) return null;

                return result;
            }
            catch (Exception)
            {
                return null;
            }
        }
	}
}
