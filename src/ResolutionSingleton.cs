/// <summary>
/// Empty generic base constrained to class types with parameterless constructors; Resolution
/// derives from it.
/// </summary>
public class ResolutionSingleton<T> where T : class,new() {

}

public class Resolution : ResolutionSingleton<Resolution> { 

}
