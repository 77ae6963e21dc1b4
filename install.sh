#!/usr/bin/env bash
# Installs what the host needs to run: Mono (the service is built for net48), libgdiplus for
# System.Drawing and Mono's System.Web.Mvc 3, which RouteConfig and FilterConfig reference.
set -eu
if ! command -v mono >/dev/null || [ ! -e /usr/lib/mono/gac/System.Web.Mvc ] || ! ldconfig -p | grep -q libgdiplus; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mono-complete libgdiplus libmono-system-web-mvc3.0-cil >/dev/null
fi
