/*
 * An empty implementation of IUtilitiesService that adds no members of its own.
 */
using Master.Services.Abstractions;

namespace Master.Services;

public class UtilitiesService : IUtilitiesService;
