// The story of a generated project starts here.
== start ==
-> end
