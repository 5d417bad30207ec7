/*
 * Rebuilds a per-tenant Redis set naming the business event types that the tenant's enabled,
 * non-system connections route. RefreshConnectionAsync looks up the tenant of one connection and
 * defers to RefreshTenantAsync. RefreshTenantAsync loads that tenant's connections with their
 * definitions and subscriptions and hands them to WriteAsync. WriteAsync asks
 * IntegrationRouteResolver for the routed types and replaces the set. Each entry point catches
 * exceptions and logs them as warnings, so a failed refresh does not propagate to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CYVITIX.Integration.Core.Data;
using CYVITIX.Integration.Core.Entities;
using CYVITIX.Services.Messaging.Constants;
using CYVITIX.Services.Messaging.Integration;
using CYVITIX.Services.Messaging.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using StackExchange.Redis;

namespace CYVITIX.Integration.Core.Services;

public sealed class IntegrationRouteCacheWriter : IIntegrationRouteCacheWriter
{
	private readonly IntegrationDbContext _db;

	private readonly IRedisMessageClient _redis;

	private readonly ILogger<IntegrationRouteCacheWriter> _logger;

	public IntegrationRouteCacheWriter(IntegrationDbContext db, IRedisMessageClient redis, ILogger<IntegrationRouteCacheWriter> logger)
	{
		_db = db;
		_redis = redis;
		_logger = logger;
	}

	public async Task RefreshTenantAsync(string tenantCode, CancellationToken cancellationToken = default)
	{
		if (string.IsNullOrWhiteSpace(tenantCode))
		{
			return;
		}
		try
		{
			// The filter applies the same system and enabled checks that Routes makes. The
			// includes are required because Routes reads the definition's category and the
			// subscriptions.
			List<TenantIntegration> connections = await _db.TenantIntegrations.AsNoTracking().Include(x => x.IntegrationDefinition).Include(x => x.EventSubscriptions)
				.Where(x => !x.IsSystem && x.Enabled && x.TenantCode == tenantCode)
				.ToListAsync(cancellationToken)
				.ConfigureAwait(false);
			await WriteAsync(tenantCode, connections, cancellationToken).ConfigureAwait(false);
		}
		catch (Exception ex)
		{
			_logger.LogWarning(ex, "Failed to refresh integration route cache for tenant {Tenant}", tenantCode);
		}
	}

	public async Task RefreshConnectionAsync(Guid connectionId, CancellationToken cancellationToken = default)
	{
		try
		{
			string tenantCode = await _db.TenantIntegrations.AsNoTracking().Where(x => x.Id == connectionId).Select(x => x.TenantCode)
				.FirstOrDefaultAsync(cancellationToken)
				.ConfigureAwait(false);
			// An unknown connection id yields null, and the cache is left untouched.
			if (tenantCode == null)
			{
				return;
			}
			await RefreshTenantAsync(tenantCode, cancellationToken).ConfigureAwait(false);
		}
		catch (Exception ex)
		{
			_logger.LogWarning(ex, "Failed to refresh integration route cache for connection {ConnectionId}", connectionId);
		}
	}

	public async Task WriteAsync(string tenantCode, IEnumerable<TenantIntegration> connections, CancellationToken cancellationToken = default)
	{
		if (string.IsNullOrWhiteSpace(tenantCode))
		{
			return;
		}
		try
		{
			IDatabase db = _redis.GetDatabase();
			if (db == null)
			{
				return;
			}
			// The fixed first member keeps the set non-empty, so the key is still written when no
			// event type is routed. The debug log subtracts it from the count.
			List<RedisValue> members = new List<RedisValue> { "__routes__" };
			members.AddRange(from eventType in IntegrationRouteResolver.RoutedEventTypes(connections)
				select (RedisValue)eventType.ToString());
			string key = IntegrationRouteCacheKeys.ForTenant(tenantCode);
			// Delete, add and expire run as one Redis transaction, so the old set is replaced as a
			// whole together with its TTL. The per-command tasks are discarded because
			// ExecuteAsync completes them.
			ITransaction tx = db.CreateTransaction();
			_ = tx.KeyDeleteAsync(key);
			_ = tx.SetAddAsync(key, members.ToArray());
			_ = tx.KeyExpireAsync(key, IntegrationRouteCacheKeys.Ttl);
			await tx.ExecuteAsync().ConfigureAwait(false);
			_logger.LogDebug("Refreshed integration route cache for tenant {Tenant} with {RouteCount} event types", tenantCode, members.Count - 1);
		}
		catch (Exception ex)
		{
			_logger.LogWarning(ex, "Failed to write integration route cache for tenant {Tenant}", tenantCode);
		}
	}
}
